/*
 * Binds its characteristic through inherited PlatformProperty behavior alone; no own logic.
 */
namespace CyveZo.App.HI.Lola
{
    using CyveZo.App.HI.Platform;

    public class LolaDeviceID : PlatformProperty
    {
        public LolaDeviceID()
            : base()
        {
        }
    }
}
