/*
 * Abstract base for INotificationRepository implementations whose only member is a protected
 * parameterless constructor.
 */
namespace SmartApp.Core.Services.Notifications
{
    public abstract class NotificationRepositoryBase : INotificationRepository
    {
        protected NotificationRepositoryBase()
        {
        }
    }
}
