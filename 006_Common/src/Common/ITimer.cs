/*
 * Timer contract: set a duration, then start, stop or restart it, query whether it is running, and
 * subscribe to timerExpired.
 */
using System;

namespace Common
{
    public interface ITimer
    {
        event EventHandler timerExpired;
        
        void SetTime(TimeSpan time);

        void StartTimer();

        void StopTimer();

        void Restart();

        bool TimerRunning { get; }
    }
}
