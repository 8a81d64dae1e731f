/*
 * Event data holding the hearing system in use before a change and the one that replaced it, both
 * fixed at construction.
 */
using System;

namespace Model
{
    public class HearingSystemChangedEventArgs : EventArgs
    {
        public IHearingSystem OldSystem { get; private set; }
        public IHearingSystem NewSystem { get; private set; }
        public HearingSystemChangedEventArgs(IHearingSystem oldSystem, IHearingSystem newSystem)
        {
            OldSystem = oldSystem;
            NewSystem = newSystem;
        }
    }
}
