// Stand-in for MvvmLight (GalaSoft.MvvmLight.Threading): DispatcherHelper runs an action on the UI dispatcher.
using System;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize()
        {
            if (UIDispatcher == null)
            {
                UIDispatcher = Dispatcher.CurrentDispatcher;
            }
        }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            // Uninitialized, this stub runs the action inline; MvvmLight throws
            // InvalidOperationException.
            if (UIDispatcher == null || UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UIDispatcher.BeginInvoke(action);
            }
        }
    }
}
