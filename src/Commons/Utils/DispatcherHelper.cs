using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Messenger.Commons.Utils
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs action at once when called on the UI thread; otherwise queues it on the
        /// application's dispatcher with the given priority and returns without waiting.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Dispatcher dispatcher = GetUIDispatcher();

            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // The (priority, delegate) overload; Mono's WindowsBase implements only this one.
                dispatcher.BeginInvoke(priority, action);
            }
        }

        // Kept in its own method so that only this call needs PresentationFramework.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher GetUIDispatcher()
        {
            return Application.Current.Dispatcher;
        }
    }
}
