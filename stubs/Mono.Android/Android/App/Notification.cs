// Stand-in for Android.App Notification and NotificationManager (Mono.Android): the phone's notification drawer, one for
// the process. A posted notification is listed by GetActiveNotifications until it is cancelled; posting under an id
// already shown replaces it. As on API 33, nothing is posted while the user has refused POST_NOTIFICATIONS. Channels are
// not modelled: a notification is shown whatever its channel (a phone drops one whose channel was never created).
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.OS;
using Android.Service.Notification;

namespace Android.App
{
    public sealed class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public string ChannelId { get; internal set; }

        public int Number { get; set; }

        public int BadgeIconType { get; internal set; }

        public NotificationFlags Flags { get; set; }

        /// <summary>The notification's title and text (ExtraTitle, ExtraText).</summary>
        public Bundle Extras { get; } = new Bundle();

        /// <summary>The resource id of the small icon.</summary>
        public int Icon { get; set; }
    }

    [System.Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        private readonly List<StatusBarNotification> _shown = new List<StatusBarNotification>();

        internal NotificationManager()
        {
        }

        public void Notify(int id, Notification notification)
        {
            if (PackageManager.GetPermissionState(Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                return;
            }
            lock (_shown)
            {
                _shown.RemoveAll(n => n.Id == id);
                _shown.Add(new StatusBarNotification(id, notification));
            }
        }

        public void Cancel(int id)
        {
            lock (_shown)
            {
                _shown.RemoveAll(n => n.Id == id);
            }
        }

        public void CancelAll()
        {
            lock (_shown)
            {
                _shown.Clear();
            }
        }

        public StatusBarNotification[] GetActiveNotifications()
        {
            lock (_shown)
            {
                return _shown.ToArray();
            }
        }
    }
}
