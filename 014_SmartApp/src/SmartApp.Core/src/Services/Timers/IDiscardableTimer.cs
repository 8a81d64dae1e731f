/*
 * Timer contract that can set a new timeout span while discarding older ones, or discard them
 * without setting a new one; expiry is raised through Timeout.
 */
using System;

namespace SmartApp.Core.Services.Timers
{
    internal delegate void TimerCallback(Object state);

    public interface IDiscardableTimer
    {
        void SetTimeoutAndDiscardOldTimeouts(TimeSpan span);

        void DiscardOldTimeouts();

        event EventHandler<EventArgs> Timeout;
    }
}
