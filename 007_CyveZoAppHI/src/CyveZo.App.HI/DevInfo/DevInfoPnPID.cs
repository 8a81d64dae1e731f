using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.DevInfo
{
    /// <summary>
    /// PnP ID of the Device Information service (7 bytes: vendor id source, vendor id, product id, product version).
    /// </summary>
    public class DevInfoPnPID : PlatformProperty
    {
    }
}
