using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The tests' one UI thread. Transport's reconnect timer is a DispatcherTimer bound to the thread that
    /// first made the Transport, so every test that touches Transport runs its body here and pumps here.
    /// </summary>
    public static class UiThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static UiThread()
        {
            new Thread(() => { foreach (Action action in Work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        public static void Run(Action body)
        {
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                try { body(); }
                catch (Exception exception) { error = ExceptionDispatchInfo.Capture(exception); }
                finally { done.Set(); }
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the UI thread did not finish");
            if (error != null)
                error.Throw();
        }
    }
}
