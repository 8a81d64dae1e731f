namespace SmartApp.Core.Services.Notifications
{
    /// <summary>
    /// The notifications the app keeps for the user. The home screen takes it; nothing is kept in it yet, as no code of the
    /// app stores a notification.
    /// </summary>
    public class NotificationRepository : NotificationRepositoryBase
    {
    }
}
