using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI
{
    /// <summary>
    /// String property holding the device name.
    /// </summary>
    public class GenAccDeviceName : StringProperty
    {
        public string GetDeviceName()
        {
            return GetString();
        }
    }
}
