/*
 * Both flags are held in one immutable snapshot that is swapped under _lock. Change builds the new
 * snapshot, takes out the waiters it satisfies, then raises AppStateChanged and completes those
 * waiters outside the lock. It then starts a delayed confirmation tagged with a change number.
 * When the delay ends, only the newest change's confirmation goes ahead, and it is raised only if
 * it differs from the last confirmed state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.Model.Managers.AppStateManager
{
    /// <summary>
    /// Whether the app is in the foreground (active) and has the focus, as the platform reports it through
    /// OnStart/OnResume/OnSleep/OnFocus/OnLostFocus. Every change raises <see cref="AppStateChanged"/> at once;
    /// a state that holds for <see cref="ConfirmedDuration"/> is raised once more as <see cref="AppStateConfirmed"/>.
    /// </summary>
    public class AppStateManager : IAppStateManager
    {
        /// <summary>
        /// Snapshots never change, so the old and new states handed to handlers stay valid after
        /// later changes.
        /// </summary>
        private sealed class State : IAppState
        {
            public State(bool active, bool focused)
            {
                IsAppActive = active;
                IsAppFocused = focused;
            }

            public bool IsAppActive { get; }

            public bool IsAppFocused { get; }
        }

        private readonly object _lock = new object();
        /// <summary>
        /// Each waiter completes when IsAppActive becomes equal to its Foreground value.
        /// </summary>
        private readonly List<(bool Foreground, TaskCompletionSource<bool> Done)> _waiters = new List<(bool, TaskCompletionSource<bool>)>();
        private State _state = new State(false, false);
        /// <summary>
        /// The state last reported through AppStateConfirmed; both states start as inactive and
        /// unfocused.
        /// </summary>
        private State _confirmed = new State(false, false);
        /// <summary>
        /// Sequence number of the latest effective change. A confirmation carrying an older number
        /// is dropped.
        /// </summary>
        private int _change;

        public event EventHandler<AppStateChangedEventArgs> AppStateChanged;

        public event EventHandler<AppStateChangedEventArgs> AppStateConfirmed;

        public TimeSpan ConfirmedDuration { get; set; } = TimeSpan.FromSeconds(2);

        public bool IsAppActive => _state.IsAppActive;

        public bool IsAppFocused => _state.IsAppFocused;

        /// <summary>The app was started by the user: it is in front and has the focus.</summary>
        public virtual void OnStart() => Change(true, true);

        public virtual void OnResume() => Change(true, null);

        /// <summary>Gone to the background: a background app has no focus either.</summary>
        public virtual void OnSleep() => Change(false, false);

        /// <summary>
        /// Only the focus changes here. After OnSleep, OnFocus yields inactive but focused.
        /// </summary>
        public virtual void OnFocus() => Change(null, true);

        public virtual void OnLostFocus() => Change(null, false);

        /// <summary>
        /// A plain delay that does not depend on the app state.
        /// </summary>
        public Task WaitAsync(TimeSpan duration, CancellationToken cancelationToken = default(CancellationToken)) =>
            Task.Delay(duration, cancelationToken);

        public Task WaitForForegroundAsync(CancellationToken cancellationToken = default(CancellationToken)) => WaitFor(true, cancellationToken);

        public Task WaitForBackgroundAsync(CancellationToken cancellationToken = default(CancellationToken)) => WaitFor(false, cancellationToken);

        private Task WaitFor(bool foreground, CancellationToken cancellationToken)
        {
            // Continuations run asynchronously, so awaiting code does not run inline inside
            // Change's release loop.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_lock)
            {
                // Already in the wanted state, so nothing is registered.
                if (_state.IsAppActive == foreground)
                {
                    return Task.CompletedTask;
                }
                _waiters.Add((foreground, done));
            }
            if (cancellationToken.CanBeCanceled)
            {
                // Removes this exact waiter and cancels it. If Change already completed the task,
                // Remove finds nothing and TrySetCanceled has no effect. An already-cancelled
                // token runs this at once.
                cancellationToken.Register(() =>
                {
                    lock (_lock)
                    {
                        _waiters.Remove((foreground, done));
                    }
                    done.TrySetCanceled(cancellationToken);
                });
            }
            return done.Task;
        }

        private void Change(bool? active, bool? focused)
        {
            State old, now;
            List<TaskCompletionSource<bool>> released;
            int change;
            lock (_lock)
            {
                old = _state;
                now = new State(active ?? old.IsAppActive, focused ?? old.IsAppFocused);
                // A change that alters neither flag raises nothing and does not bump the counter,
                // so a pending confirmation keeps running.
                if (now.IsAppActive == old.IsAppActive && now.IsAppFocused == old.IsAppFocused)
                {
                    return;
                }
                _state = now;
                change = ++_change;
                // A focus-only change keeps the active flag. Waiters for that value were released
                // earlier or never queued, so none are found.
                released = _waiters.FindAll(w => w.Foreground == now.IsAppActive).ConvertAll(w => w.Done);
                _waiters.RemoveAll(w => w.Foreground == now.IsAppActive);
            }
            AppStateChanged?.Invoke(this, new AppStateChangedEventArgs(old, now));
            released.ForEach(w => w.TrySetResult(true));
            // The confirmation is started without being awaited.
            _ = ConfirmAsync(change);
        }

        private async Task ConfirmAsync(int change)
        {
            // Example with 2 s: a change numbered 5 at t=0 and one numbered 6 at t=1. At t=2 the
            // confirmation for 5 sees _change 6 and stops; at t=3 the one for 6 goes ahead.
            await Task.Delay(ConfirmedDuration).ConfigureAwait(false);
            State old, now;
            lock (_lock)
            {
                if (change != _change)
                {
                    return;
                }
                old = _confirmed;
                now = _confirmed = _state;
            }
            // Confirmed state is active and focused. OnLostFocus and then OnFocus within the delay
            // drop the first confirmation, and the second finds the confirmed state unchanged, so
            // nothing is raised.
            if (old.IsAppActive != now.IsAppActive || old.IsAppFocused != now.IsAppFocused)
            {
                AppStateConfirmed?.Invoke(this, new AppStateChangedEventArgs(old, now));
            }
        }
    }
}
