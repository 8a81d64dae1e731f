/*
 * Holds the characteristic's bytes using only behavior inherited from PlatformProperty.
 */
namespace CyveZo.App.HI.GN
{
    using CyveZo.App.HI.Platform;

    public class GNClassifierData : PlatformProperty
    {
    }
}
