/*
 * Platforms the app can tell apart, numbered from zero in declared order, with Android being 0.
 */
namespace CyveZo.App.Common.DataStructures
{
    public enum PlatformOS
    {
        Android,
        iOS,
        Remote,
        MacOS,
        CPD,
        WEB
    }
}
