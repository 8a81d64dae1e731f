/*
 * Shows and clears a single app badge notification on Android. Each read of the
 * NotificationManager or AlarmManager property fetches the system service again. If that service
 * comes back null, an ArgumentNullException is reported to the exception tracker and null is
 * returned, so callers use null-conditional calls. CreateBadgeNotification does nothing when an
 * active badge already shows the same number; otherwise it posts under the fixed BADGE_ID, which
 * ClearBadgeNotification cancels.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Serilog;
using SmartApp.Core.Services.Notifications;
using SmartApp.Core.Services.Tracking;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Localization;
using SmartApp.Core.Helpers;
using SmartApp.Droid.Services;
using SmartApp.View.Droid;
using Xamarin.Essentials;
using Application = Android.App.Application;

namespace SmartApp.View.Droid.Services
{
    public class NotificationService : INotificationService
    {
        #region Fields
        private const string DAILY_CHANNEL_ID = "1";
        /// <summary>
        /// Channel passed to the builder, and also used to recognise a badge notification that is
        /// already showing.
        /// </summary>
        private const string BADGE_CHANNEL_ID = "com.callano.Badge.rfu";
        /// <summary>
        /// A single fixed id means each new badge replaces the previous one, and Cancel can remove
        /// it.
        /// </summary>
        private const int BADGE_ID = 0;
        private int requestCode;
        private readonly IMvxLanguageBinder textSource;
        private readonly IExceptionTrackingService exceptionTrackingService;
        #endregion

        #region Constructor
        public NotificationService()
        {
            this.textSource = new MvxLanguageBinder("General", "Common");
            // The tracker is resolved at construction, so it must be registered in the IoC
            // container before this service is created.
            exceptionTrackingService = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();
        }
        #endregion

        #region Properties

        private NotificationManager NotificationManager
        {
            get
            {
                NotificationManager notificationManager;

                notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

                // A null service is reported but not thrown, and the property still returns null.
                if (notificationManager is null)
                {
                    var exception = new ArgumentNullException("Value of notificationManager is null! " +"Getting the Notification service failed");
                    exceptionTrackingService.TrackException(exception, new Dictionary<string, string>(){{"Cast likely failed for notificationManager", exception.Message},{ "Where", "NotificationService-NotificationManager" }}, Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(exception),"Exception.txt"));
                }

                return notificationManager;

            }
        }

        private AlarmManager AlarmManager
        {
            get
            {
                AlarmManager alarmManager;

                // Get the Alarm service.
                alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);

                // Same handling as NotificationManager: the failure is tracked and null is
                // returned.
                if (alarmManager is null)
                {
                    var exception = new ArgumentNullException("Value of alarmManager is null! " + "Getting the alarm service failed");
                    exceptionTrackingService.TrackException(exception, new Dictionary<string, string>(){{"Cast likely failed for alarmManager", exception.Message},{ "Where", "NotificationService-NotificationManager" }}, Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(exception),"Exception.txt"));
                }

                return alarmManager;

            }
        }

        #endregion

        public void CreateBadgeNotification(int badgeNumber, string notificationText)
        {
            // The builder is given the current Activity as its context. With no activity in front,
            // nothing is posted.
            Activity context = Platform.CurrentActivity;
            if (context == null)
            {
                return;
            }
            try
            {               
                // Check if you allready have displayed the badge notification
                if (NotificationManager?.GetActiveNotifications()?.FirstOrDefault(x=> x.Notification?.ChannelId == BADGE_CHANNEL_ID &&  x.Notification.Number == badgeNumber) is not null)
                {
                    return;
                }
                else
                {
                    // Auto-cancel removes the notification when it is tapped. SetNumber supplies
                    // the count that the launcher badge can show, using the small icon as the
                    // badge icon.
                    Android.App.Notification Notificationsetup = new NotificationCompat.Builder(context, BADGE_CHANNEL_ID)
                        .SetAutoCancel(true).SetContentText(notificationText)
                        .SetContentTitle("Baha\u00A0Smart")
                        .SetNumber(badgeNumber)
                        .SetSmallIcon(Resource.Drawable.ic_notification)
                        .SetBadgeIconType(NotificationCompat.BadgeIconSmall)
                        .Build();

                    // This reads the property again, so the system service is fetched a second
                    // time.
                    NotificationManager?.Notify(BADGE_ID, Notificationsetup);
                }

            }
            catch (Exception ex)
            {
               // Failures are only logged at debug level and never reach the caller.
               Log.Logger.Debug(ex.Message);
            }
        }

        public void ClearBadgeNotification()
        {
            // This is for canceling badge notification
            NotificationManager?.Cancel(BADGE_ID);
        }
    }
}
