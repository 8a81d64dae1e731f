using SmartApp.Core.Enumerations;
using SmartApp.Core.Interfaces;

namespace SmartApp.View.Droid.Services.Settings
{
    /// <summary>
    /// The phone as the screens lay out for it: Android, whose app window ends above the system bars, so no margin is
    /// kept free at the bottom (an iPhone keeps its home indicator's).
    /// </summary>
    public class DeviceSettings : IDeviceSettings
    {
        public PlatformType Platform => PlatformType.Android;

        public int SafeAreaMargin => 0;
    }
}
