/*
 * Event arguments holding a changed program's id and side, both read-only once constructed.
 */
using System;

namespace SmartApp.Core.Events
{
    public class ProgramChangedEventArgs : EventArgs
    {
        public ProgramChangedEventArgs(string id, Side side)
        {
            Id = id;
            Side = side;
        }

        public string Id { get; }
        public Side Side { get; }
    }
}
