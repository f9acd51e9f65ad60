// Stand-in for HandyControl (HandyControl.Tools.Extension): the dialog result contract and the Dialog extension methods.
using System;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;

namespace HandyControl.Tools.Extension
{
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }

    public static class DialogExtension
    {
        private static object ContentContext(Dialog dialog) => (dialog.Content as FrameworkElement)?.DataContext;

        public static Dialog Initialize<TContext>(this Dialog dialog, Action<TContext> configure)
        {
            if (!(ContentContext(dialog) is TContext context))
            {
                throw new InvalidOperationException("The dialog content's DataContext is not " + typeof(TContext).Name);
            }
            configure?.Invoke(context);
            return dialog;
        }

        public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
        {
            var completion = new TaskCompletionSource<TResult>();
            try
            {
                if (!(ContentContext(dialog) is IDialogResultable<TResult> resultable))
                {
                    throw new InvalidOperationException("The dialog content's DataContext is not IDialogResultable<" + typeof(TResult).Name + ">");
                }
                resultable.CloseAction = dialog.Close;
                dialog.Closed += (s, e) => completion.TrySetResult(resultable.Result);
                if (dialog.IsClosed)
                {
                    completion.TrySetResult(resultable.Result);
                }
            }
            catch (Exception e)
            {
                completion.TrySetException(e);
            }
            return completion.Task;
        }
    }
}
