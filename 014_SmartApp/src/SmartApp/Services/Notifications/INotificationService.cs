/*
 * Sets a numbered badge with its text, or clears the badge.
 */
namespace SmartApp.Core.Services.Notifications
{
    public interface INotificationService
    {
        void CreateBadgeNotification(int number, string notificationText);

        void ClearBadgeNotification();
    }
}
