namespace SmartApp.Core.Services.Notifications
{
    /// <summary>
    /// The notifications the app keeps for the user.
    /// </summary>
    public interface INotificationRepository
    {
    }
}
