/*
 * Event data that pairs a sound processor's side with the state it changed to. Both values are
 * read-only.
 */
using System;

namespace SmartApp.Core.Services.Connection
{
    public class SoundProcessorStateChangedEventArgs : EventArgs
    {
        public SoundProcessorStateChangedEventArgs(Side side, SoundProcessorState state)
        {
            Side = side;
            State = state;
        }

        public Side Side { get; }
        public SoundProcessorState State { get; }
    }
}
