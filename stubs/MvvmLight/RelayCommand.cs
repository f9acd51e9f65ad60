// Stand-in for MvvmLight (GalaSoft.MvvmLight.Command): RelayCommand and RelayCommand<T> with their own CanExecuteChanged.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, bool keepTargetAlive = false) : this(execute, null, keepTargetAlive)
        {
        }

        /// <summary>
        /// keepTargetAlive is ignored and the delegate is held strongly; MvvmLight keeps a weak
        /// reference to it unless keepTargetAlive is true.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute, bool keepTargetAlive = false)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public virtual void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                execute();
            }
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute, bool keepTargetAlive = false) : this(execute, null, keepTargetAlive)
        {
        }

        /// <summary>
        /// As in the non-generic stub, keepTargetAlive is ignored here, whereas MvvmLight holds the
        /// delegates weakly unless it is true.
        /// </summary>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute, bool keepTargetAlive = false)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        private static T Cast(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }
            if (parameter is T value)
            {
                return value;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return type.IsEnum ? (T)Enum.Parse(type, parameter.ToString()) : (T)Convert.ChangeType(parameter, type);
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(Cast(parameter));
        }

        public virtual void Execute(object parameter)
        {
            var value = Cast(parameter);
            if (canExecute == null || canExecute(value))
            {
                execute(value);
            }
        }
    }
}
