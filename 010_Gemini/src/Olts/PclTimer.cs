/*
 * Runs a callback once with its state after dueTime milliseconds on the default scheduler;
 * disposing before then cancels the delay, and OnlyOnRanToCompletion keeps a cancelled delay from
 * calling back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Gemini.Olts
{
    internal sealed class PclTimer : CancellationTokenSource, IDisposable
    {
        internal PclTimer(PclTimerCallback callback, object state, int dueTime)
        {
            Task.Delay(dueTime, Token).ContinueWith(
                (t, s) =>
                {
                    var tuple = (Tuple<PclTimerCallback, object>)s;
                    tuple.Item1(tuple.Item2);
                }, Tuple.Create(callback, state),
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.Default);
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}
