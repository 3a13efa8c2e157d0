// Stand-in for Microsoft.Bcl.Async (the async back-port for .NET 4.0), which the package registry does not serve:
// TaskEx, which the callers use without importing Microsoft.Threading.Tasks, forwards to the framework's Task.
namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task Delay(int millisecondsDelay)
        {
            return Task.Delay(millisecondsDelay);
        }

        public static Task Delay(int millisecondsDelay, CancellationToken cancellationToken)
        {
            return Task.Delay(millisecondsDelay, cancellationToken);
        }

        public static Task<TResult> FromResult<TResult>(TResult result)
        {
            return Task.FromResult(result);
        }

        public static Task<Task> WhenAny(params Task[] tasks)
        {
            return Task.WhenAny(tasks);
        }
    }
}
