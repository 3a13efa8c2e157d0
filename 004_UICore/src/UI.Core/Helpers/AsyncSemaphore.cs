using System.Threading;
using System.Threading.Tasks;

namespace UI.Core.Helpers
{
    /// <summary>
    /// An asynchronous lock: one caller at a time may talk to the device over the link.
    /// </summary>
    public sealed class AsyncSemaphore
    {
        private readonly SemaphoreSlim _semaphore;

        public AsyncSemaphore(int count)
        {
            _semaphore = new SemaphoreSlim(count, count);
        }

        public Task WaitAsync()
        {
            return _semaphore.WaitAsync();
        }

        public void Release()
        {
            _semaphore.Release();
        }
    }
}
