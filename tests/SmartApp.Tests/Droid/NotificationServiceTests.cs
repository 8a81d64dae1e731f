using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using MvvmCross;
using SmartApp.Core.Services.Tracking;
using SmartApp.View.Droid.Services;
using Xamarin.Essentials;
using Xunit;

namespace SmartApp.Tests.Droid
{
    public class NotificationServiceTests
    {
        /// <summary>
        /// The badge for a firmware update (RFU) reaches the phone's notification drawer once per number, on the badge
        /// channel with the app's notification icon; clearing it takes it away. While the user refuses notifications
        /// nothing is posted.
        /// </summary>
        [Fact]
        public void TheRfuBadgeIsPostedOnceAndCleared()
        {
            // Registered in the IoC container before the service is built.
            Mvx.IoCProvider.RegisterSingleton<IExceptionTrackingService>(new ExceptionTrackingService());
            // Xamarin.Essentials needs a current activity before the service runs.
            Platform.Init(new Activity(), null);
            var drawer = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            var service = new NotificationService();
            try
            {
                service.CreateBadgeNotification(1, "A firmware update is available.");
                // Posting the same number twice must still leave a single entry in the drawer.
                service.CreateBadgeNotification(1, "A firmware update is available.");
                var badge = Assert.Single(drawer.GetActiveNotifications()).Notification;
                Assert.Equal("com.callano.Badge.rfu", badge.ChannelId);
                Assert.Equal(1, badge.Number);
                Assert.Equal(SmartApp.View.Droid.Resource.Drawable.ic_notification, badge.Icon);
                Assert.Equal("A firmware update is available.", badge.Extras.GetString(Notification.ExtraText));

                service.ClearBadgeNotification();
                Assert.Empty(drawer.GetActiveNotifications());

                // With the permission refused, even a new number posts nothing.
                PackageManager.SetPermissionState(Manifest.Permission.PostNotifications, Permission.Denied);
                service.CreateBadgeNotification(2, "A firmware update is available.");
                Assert.Empty(drawer.GetActiveNotifications());
            }
            finally
            {
                // Runs even after a failed assertion, so later tests start with the permission
                // granted and an empty drawer.
                PackageManager.SetPermissionState(Manifest.Permission.PostNotifications, Permission.Granted);
                drawer.CancelAll();
            }
        }
    }
}
