// Stand-in for the maker's Jalterex.Functional library (see Result.cs).
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Jalterex.Functional
{
    public static class ResultTimeoutExtension
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ResultTimeoutExtension));

        // func gets a token cancelled after timeout ms (no limit when timeout <= 0) or with cancellationToken.
        // When the time runs out or the caller cancels, the message is logged and the answer has no value.
        public static async Task<Maybe<T>> ExecuteWithTimeout<T>(
            Func<CancellationToken, Task<Maybe<T>>> func,
            int timeout,
            string message,
            CancellationToken cancellationToken)
        {
            using (var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                try
                {
                    Task<Maybe<T>> work = func(source.Token);
                    Task expiry = Task.Delay(timeout > 0 ? timeout : Timeout.Infinite, source.Token);
                    if (await Task.WhenAny(work, expiry).ConfigureAwait(false) == work)
                    {
                        return await work.ConfigureAwait(false);
                    }

                    work.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                }
                catch (OperationCanceledException) when (source.IsCancellationRequested)
                {
                }
                finally
                {
                    source.Cancel();
                }

                Log.Warn(message);
                return default(Maybe<T>);
            }
        }
    }
}
