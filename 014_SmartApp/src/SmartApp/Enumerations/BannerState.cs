/*
 * Lifecycle states of a banner. Unknown is 0, the default value.
 */
namespace SmartApp.Core.Enumerations
{
    public enum BannerState
    {
        Unknown = 0,
        Start,
        Fail,
        Complete,
        Cleared,
        TimedOut
    }
}
