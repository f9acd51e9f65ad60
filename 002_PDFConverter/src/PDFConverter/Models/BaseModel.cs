/*
 * Base class for bindable models that raises PropertyChanged for a given name, plus enums for load
 * state and execution state.
 */
using System.ComponentModel;

namespace PDFConverter.Models
{
    public abstract class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event on every call, even when the value did not change. Derived setters call
        /// it with nameof.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// 加载状态
    /// </summary>
    public enum LoadState
    {
        None,
        Loading,
        Loaded,
        Failed
    }

    /// <summary>
    /// 执行状态
    /// </summary>
    public enum ExecuteState
    {
        None,
        Prepared,
        Waiting,
        Executing,
        Succeed,
        Failed
    }
}
