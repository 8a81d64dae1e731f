/*
 * Badge counts, both total and per source, with a method that refreshes the badge.
 */
namespace SmartApp.Core.Services.Notifications
{
    public interface IBadgeService
    {
        int TotalBadgeNumber { get; }

        int RfuBadgeNumber { get; }

        int BackgroundLocationBadgeNumber { get; }
        void UpdateBadgeNotification();
    }
}
