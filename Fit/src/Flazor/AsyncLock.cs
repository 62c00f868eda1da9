/*
 * Gives async mutual exclusion: LockAsync awaits a single-slot semaphore and returns a disposable
 * whose Dispose releases it, so callers hold the lock for the span of a using block.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Fit.Flazor
{
    public class AsyncLock
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public async Task<IDisposable> LockAsync()
        {
            await semaphore.WaitAsync();
            return new Releaser(semaphore);
        }
        private class Releaser : IDisposable
        {
            private SemaphoreSlim s;
            public Releaser(SemaphoreSlim semaphore)
            {
                s = semaphore;
            }

            public void Dispose()
            {
                s.Release();
            }
        }
    }
}
