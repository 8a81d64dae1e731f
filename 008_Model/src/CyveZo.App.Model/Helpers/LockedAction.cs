/*
 * Runs actions or async tasks one at a time through one shared AsyncLock per instance. It waits up
 * to a given time for the lock and reports false if that wait is cancelled. Each call makes its
 * own CancellationTokenSource that cancels after the wait time, so the timeout bounds only getting
 * the lock, not the work done while holding it.
 */
using Nito.AsyncEx;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.Model.Helpers
{
    public sealed class LockedAction
    {
        public Task<bool> Execute(Action action)
        {
            return Execute(TimeSpan.Zero, action);
        }

        public Task<bool> Execute(Func<Task> task)
        {
            return Execute(TimeSpan.Zero, task);
        }

        private readonly AsyncLock _asyncLock = new AsyncLock();

        public async Task<bool> Execute(TimeSpan waitTime, Action action)
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }

            var cts = new CancellationTokenSource(waitTime);
            try
            {
                using (await _asyncLock.LockAsync(cts.Token))
                {
                    action();
                    return true;
                }
            }
            catch (TaskCanceledException) when (cts.IsCancellationRequested)
            {
                // A cancelled lock wait surfaces as TaskCanceledException and becomes false. The
                // filter lets other cancellations propagate unless this call's timer has also
                // fired.
                return false;
            }
        }

        public async Task<bool> Execute(TimeSpan waitTime, Func<Task> task)
        {
            if (task == null) { throw new ArgumentNullException(nameof(task)); }

            var cts = new CancellationTokenSource(waitTime);
            try
            {
                using (await _asyncLock.LockAsync(cts.Token))
                {
                    // The lock stays held across the awaited task, so the next caller waits until
                    // this task has finished.
                    await task();
                    return true;
                }
            }
            catch (TaskCanceledException) when (cts.IsCancellationRequested)
            {
                return false;
            }
        }
    }
}
