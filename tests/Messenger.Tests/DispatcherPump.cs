using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;

namespace Messenger.Tests
{
    /// <summary>
    /// Runs the current thread's dispatcher loop until a condition holds or a timeout passes, so that
    /// DispatcherTimers created on this thread tick. Uses only what Mono's WindowsBase implements.
    /// </summary>
    public static class DispatcherPump
    {
        public static bool Until(Func<bool> condition, TimeSpan timeout)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            DispatcherFrame frame = new DispatcherFrame();
            Stopwatch watch = Stopwatch.StartNew();
            // Mono's loop wakes only for a post from another thread, so the check is posted.
            using (new Timer(_ => dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                if (condition() || watch.Elapsed >= timeout)
                    frame.Continue = false;
            })), null, 0, 10))
            {
                Dispatcher.PushFrame(frame);
            }
            return condition();
        }
    }
}
