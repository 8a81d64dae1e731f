/*
 * Computes the app's badge count from pending firmware updates and pushes it to the notification
 * service, choosing the call by platform. TotalBadgeNumber is recomputed on each access, so every
 * UpdateBadgeNotification call reflects the firmware update service's current count. The
 * constructor resolves its three dependencies from the MvvmCross IoC container, so they must be
 * registered before a BadgeService is created.
 */
using MvvmCross;
using MvvmCross.Localization;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using Xamarin.Forms;

namespace SmartApp.Core.Services.Notifications
{
    public class BadgeService : IBadgeService
    {
        public int TotalBadgeNumber => this.RfuBadgeNumber + 
            this.BackgroundLocationBadgeNumber;

        public int RfuBadgeNumber => firmwareUpdateService.FirmwareCount();

        /// <summary>
        /// Returns 0, so TotalBadgeNumber currently equals RfuBadgeNumber; for example, 2 pending
        /// firmware updates give a total of 2.
        /// </summary>
        public int BackgroundLocationBadgeNumber => 0;

        private IMvxLanguageBinder textSource;
        private readonly IFirmwareUpdateService firmwareUpdateService;
        private readonly INotificationService notificationService;
        private readonly ISettingsService settingService;
        /// <summary>
        /// Created on first use and then cached; texts are looked up in the "General"/"Common"
        /// localization namespace.
        /// </summary>
        private IMvxLanguageBinder TextSource => this.textSource ?? (this.textSource = new MvxLanguageBinder("General", "Common"));

        public BadgeService()
        { 
            this.firmwareUpdateService = Mvx.IoCProvider.Resolve<IFirmwareUpdateService>();
            this.settingService = Mvx.IoCProvider.Resolve<ISettingsService>();
            this.notificationService = Mvx.IoCProvider.Resolve<INotificationService>();
        }

        public void UpdateBadgeNotification()
        {
            // On iOS the badge carries only the count with an empty description; other platforms
            // attach a localized description.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (this.TotalBadgeNumber > 0)
                {
                    notificationService.CreateBadgeNotification(
                        this.TotalBadgeNumber,
                        string.Empty);
                }
                else
                {
                    notificationService.ClearBadgeNotification();
                }
            }
            else
            {
                if (this.TotalBadgeNumber > 0)
                {
                    // The combined text needs both counts positive; if only the location count
                    // were positive, neither branch would run and the existing notification would
                    // stay as it is.
                    if (this.RfuBadgeNumber > 0 && this.BackgroundLocationBadgeNumber > 0)
                    {
                        this.notificationService.CreateBadgeNotification(
                            this.TotalBadgeNumber,
                            TextSource.GetText("Notification.Combined.Description"));
                    }
                    else if (this.RfuBadgeNumber > 0)
                    {
                        this.notificationService.CreateBadgeNotification(
                            this.RfuBadgeNumber,
                            TextSource.GetText("RFU.Notification.Description"));
                    }
                }
                else
                {
                    this.notificationService.ClearBadgeNotification();
                }
            }
        }
    }
}
