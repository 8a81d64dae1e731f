/*
 * Carries its characteristic's bytes through inherited PlatformProperty behavior; nothing added.
 */
namespace CyveZo.App.HI.Lola
{
    using CyveZo.App.HI.Platform;

    public class LolaProtocolInfo : PlatformProperty
    {
        public LolaProtocolInfo()
            : base()
        {
        }
    }
}
