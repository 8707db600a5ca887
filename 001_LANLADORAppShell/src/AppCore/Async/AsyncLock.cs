/*
 * Gives async code a mutual-exclusion lock. LockAsync waits on a one-slot SemaphoreSlim and yields
 * a Releaser whose Dispose frees the slot, so the usual pattern is using (await l.LockAsync()).
 * Each acquisition needs exactly one Dispose. The lock tracks no owner, so a holder that locks
 * again waits on itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.AppCore.Async 
{
    public class AsyncLock
    {
        private readonly SemaphoreSlim m_semaphore;
        private readonly Task<Releaser> m_releaser;

        public AsyncLock()
        {
            m_semaphore = new SemaphoreSlim(1);
            m_releaser = Task.FromResult(new Releaser(this));
        }


        public Task<Releaser> LockAsync()
        {
            var wait = m_semaphore.WaitAsync();
            // When the wait completed synchronously, the one cached, already finished task is
            // returned instead of allocating a continuation.
            return wait.IsCompleted ?
                        m_releaser :
                        wait.ContinueWith((task, state) => new Releaser((AsyncLock)state),
                        this,
                        CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default);
        }

        public struct Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease){
                m_toRelease = toRelease;
            }

            public void Dispose(){
                // A default(Releaser) holds no lock, so disposing it releases nothing.
                if (m_toRelease != null){
                    m_toRelease.m_semaphore.Release();
                }
            }
        }      

    }

}
