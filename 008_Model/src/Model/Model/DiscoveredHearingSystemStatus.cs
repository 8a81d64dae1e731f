/*
 * Lists whether a discovered system is complete, or which side, or both sides, are missing.
 */
namespace Model
{
    public enum DiscoveredHearingSystemStatus
    {
        Complete,
        IncompleteLeftSideMissing,
        IncompleteRightSideMissing,
        IncompleteBothSidesMissing
    }
}
