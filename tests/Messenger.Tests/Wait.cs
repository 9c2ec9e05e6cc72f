using System;
using System.ComponentModel;
using System.Threading;
using Messenger.Networks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Messenger.Tests
{
    /// <summary>
    /// Starts a BackgroundWorker call of the code and waits for the NetResult that it completes with.
    /// </summary>
    public static class Wait
    {
        public static NetResult For(Action<RunWorkerCompletedEventHandler> start)
        {
            // Without a context the completion runs on the thread pool, not on the blocked test thread.
            SynchronizationContext.SetSynchronizationContext(null);
            var done = new ManualResetEventSlim();
            NetResult result = null;
            Exception error = null;
            // e.Result rethrows what DoWork threw, which would end the test host on the thread pool.
            start((sender, e) => { if (e.Error != null) error = e.Error; else result = e.Result as NetResult; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no answer");
            Assert.True(error == null, "the worker threw: " + error);
            return result;
        }
    }
}
