/*
 * Lists discovery stages from Undecided to Idle; Established is an alias sharing DiscoverKnownHIs'
 * value.
 */
namespace Model
{
    public enum ConnectionManagerDiscoverState
    {
        Undecided,
        Initialising,
        DiscoverKnownHIs,
        DiscoverUnknownHIs,
        Idle,
        Established = DiscoverKnownHIs
    }
}
