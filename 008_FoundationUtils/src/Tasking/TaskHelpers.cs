using System;
using System.Threading.Tasks;

namespace Foundation.Utils.Tasking
{
    /// <summary>
    /// Static helpers only; holds no state, so calls from any thread need no coordination.
    /// </summary>
    public static class TaskHelpers
    {
        /// <summary>
        ///     This simply waits until a <see cref="TimeSpan"/> has elapsed and returns when it has.  
        /// </summary>
        /// <remarks>
        ///     Note that this method is synchronous and does cause 
        ///     the calling thread to BLOCK until the delay has elapsed, so it should not be called
        ///     on a thread that other work depends on (such as a UI thread).
        /// 
        ///     It is a convenience wrapper around <see cref="Task.Delay(TimeSpan)"/> followed by a wait,
        ///     and can be used in place of Thread.Sleep.
        /// </remarks>
        /// <param name="delay"></param>
        public static void SynchronousDelay(TimeSpan delay)
        {
            // Wait rethrows any fault wrapped in an AggregateException; a negative span other than
            // -1 ms makes Task.Delay throw ArgumentOutOfRangeException, and -1 ms waits forever.
            Task.Delay(delay).Wait();
        }
    }
}
