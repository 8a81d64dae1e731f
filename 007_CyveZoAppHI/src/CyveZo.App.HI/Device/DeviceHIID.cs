using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.Device
{
    /// <summary>
    /// The instrument's identity (HIID), 20 bytes, used as it is read.
    /// </summary>
    public class DeviceHIID : PlatformProperty
    {
    }
}
