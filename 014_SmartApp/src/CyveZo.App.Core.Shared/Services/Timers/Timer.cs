/*
 * A cancellable periodic timer that waits dueTime ms, then fires the callback on the thread pool
 * every period ms until Dispose cancels it. Disposing before dueTime skips the loop entirely,
 * because of NotOnCanceled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SmartApp.Core.Services.Timers
{
    sealed class Timer : CancellationTokenSource, IDisposable
    {
        public Timer(TimerCallback callback, object state, int dueTime, int period)
        {
            Task.Delay(dueTime, Token)
                .ContinueWith(async (t, s) =>
                {
                    var tuple = (Tuple<TimerCallback, object>)s;

                    while (true)
                    {
                        // Checked once per tick. The delay below ignores the token, so after
                        // Dispose the loop ends within one period.
                        if (IsCancellationRequested) break;

                        // Not awaited, so a slow callback does not delay the next tick and calls
                        // may overlap.
                        Task.Run(() => tuple.Item1(tuple.Item2));

                        await Task.Delay(period);
                    }
                }, Tuple.Create(callback, state),
                CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted, TaskScheduler.Default);
        }


        public void Dispose()
        {
            Cancel();
        }
    }
}
