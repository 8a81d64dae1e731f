/*
 * Raises the Timeout event once after a delay and uses a generation counter so callers can cancel
 * pending timeouts without stopping the timer.
 */
using System;

namespace SmartApp.Core.Services.Timers
{
    public sealed class DiscardableTimer : IDiscardableTimer
    {
        /// <summary>
        /// Each timer captures this counter's value, and a callback raises Timeout only if the
        /// value still matches. Incrementing it invalidates every pending callback.
        /// </summary>
        int _timeoutId = 0;
        Timer _timer = null;

        public event EventHandler<EventArgs> Timeout = (s, e) => { };

        public void SetTimeoutAndDiscardOldTimeouts(TimeSpan span)
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            int timeoutId = _timeoutId;

            _timer = new Timer((parameter) =>
            {
                _timer.Cancel();

                OnTimeout(timeoutId);
            },
            null,
            Convert.ToInt32(span.TotalMilliseconds),
            10000);
        }

        void OnTimeout(int timeoutId)
        {
            if (timeoutId == _timeoutId)
            {
                // Advancing the counter after firing turns later periodic callbacks of the same
                // timer into no-ops.
                _timeoutId++;

                Timeout(this, EventArgs.Empty);
            }
        }

        public void DiscardOldTimeouts()
        {
            _timeoutId++;
        }
    }
}
