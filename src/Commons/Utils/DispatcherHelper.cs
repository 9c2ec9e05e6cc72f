using System;
using System.Windows.Threading;

namespace Messenger.Commons.Utils
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// The UI thread's dispatcher, kept by Initialize when the application starts.
        /// </summary>
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Called once on the UI thread before anything is queued to it.
        /// </summary>
        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs action at once when called on the UI thread; otherwise queues it on the UI
        /// dispatcher with the given priority and returns without waiting.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // The (priority, delegate) overload; Mono's WindowsBase implements only this one.
                UIDispatcher.BeginInvoke(priority, action);
            }
        }
    }
}
