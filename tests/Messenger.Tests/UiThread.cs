using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

namespace System.Runtime.CompilerServices
{
    /// <summary>Not in net48; the compiler needs only its name.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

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

        /// <summary>
        /// Runs when the test assembly loads, before any test: many singletons make the Transport on
        /// first use, and its timer must belong to this thread whichever test comes first.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void MakeTransport()
        {
            Run(() => Networks.Transport.Instance());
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
