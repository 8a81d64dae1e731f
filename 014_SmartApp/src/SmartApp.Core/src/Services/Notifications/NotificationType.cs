/*
 * Notification kinds with explicit values from 0 to 8. Unknown is 0, so a default-initialized
 * value reads as Unknown.
 */
namespace SmartApp.Core.Services.Notifications
{
    public enum NotificationType
    {
        Unknown = 0,
		Scheduled = 1,
        DeviceConnected = 2,
        DeviceDisconnected = 3,
        DeviceLowBatteryLeft = 4,
        DeviceLowBatteryRight = 5,
        DeviceLowBatteryBoth = 6,
        LocationEnter = 7,
        LocationExit = 8
    }
}
