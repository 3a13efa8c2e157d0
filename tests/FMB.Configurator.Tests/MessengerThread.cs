/*
 * Starts one background thread that owns a WPF Dispatcher, initializes the Messenger with it and
 * runs its loop. Run posts work to that thread and blocks the caller until the work is done. The
 * Lazy creates the thread on first use only.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using UI.Core.EventMessenger;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// The Messenger is initialized once per AppDomain, as App.OnStartup does, on a thread that runs its dispatcher;
    /// tests call the Messenger from that thread (Mono's Dispatcher lacks Invoke(Action), and its cross-thread Invoke never returns).
    /// </summary>
    internal static class MessengerThread
    {
        private static readonly Lazy<Dispatcher> Instance = new Lazy<Dispatcher>(Start);

        public static T Run<T>(Func<T> func)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                // BeginInvoke queues the work, which runs in queue order on the dispatcher thread
                // while the caller waits on the event.
                Instance.Value.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        // The exception is caught on the dispatcher thread so its loop keeps
                        // running, then rethrown to the caller wrapped in an AggregateException.
                        error = e;
                    }
                    // Set runs whether or not func threw, so the caller never waits forever.
                    done.Set();
                }));
                done.Wait();
            }
            if (error != null)
            {
                throw new AggregateException(error);
            }
            return result;
        }

        public static void Run(Action action)
        {
            // Wraps the action in a Func that returns a dummy value so both overloads share one
            // path.
            Run(() => { action(); return true; });
        }

        private static Dispatcher Start()
        {
            Dispatcher dispatcher = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                Messenger.Initialize(dispatcher);
                ready.Set();
                Dispatcher.Run();
            }) { IsBackground = true, Name = "Messenger dispatcher" };
            thread.Start();
            // Returns the dispatcher only once it has been captured and the Messenger initialized
            // on its thread.
            ready.Wait();
            return dispatcher;
        }
    }
}
