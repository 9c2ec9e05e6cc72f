using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Messenger.Networks;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("Messenger.Tests.UiThreadFramework", "Messenger.Tests")]

namespace Messenger.Tests
{
    /// <summary>
    /// xunit's own framework, which first makes the Transport on UiThread, before any test runs. Office,
    /// ChatRoomList, OrgFavoritesList and Chat make it when first used; from a test's own thread (a pool
    /// thread) its timer would tick on a dispatcher that nothing pumps, and a drop would never reconnect.
    /// </summary>
    public sealed class UiThreadFramework : XunitTestFramework
    {
        public UiThreadFramework(IMessageSink messageSink) : base(messageSink)
        {
            UiThread.Run(() => Transport.Instance());
        }
    }

    /// <summary>
    /// The tests' one UI thread. Transport's reconnect timer is a DispatcherTimer bound to the thread that
    /// made the Transport (this one, see UiThreadFramework), so every test that touches Transport runs its
    /// body here and pumps here.
    /// </summary>
    public static class UiThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        private static ManualResetEventSlim _last;

        static UiThread()
        {
            new Thread(() => { foreach (Action action in Work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs body here and waits for it. A body that never ends holds the thread for good: the tests
        /// after it fail at once instead of each waiting behind it.
        /// </summary>
        public static void Run(Action body)
        {
            Assert.True(_last == null || _last.IsSet, "an earlier test still holds the UI thread");
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim done = _last = new ManualResetEventSlim();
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
