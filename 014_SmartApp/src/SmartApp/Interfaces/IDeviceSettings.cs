/*
 * Reports the current platform and a safe-area margin as an integer.
 */
using SmartApp.Core.Enumerations;

namespace SmartApp.Core.Interfaces
{
    public interface IDeviceSettings
    {
        PlatformType Platform { get; }
        int SafeAreaMargin { get; }
    }
}
