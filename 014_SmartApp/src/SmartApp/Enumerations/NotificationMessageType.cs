/*
 * Origins of a notification message. Unknown is 0.
 */
namespace SmartApp.Core.Enumerations
{
    public enum NotificationMessageType
    {
        Unknown,
        Scheduled,
        RegionEnter,
        RemoteNotification
    }
}
