// Stand-in for Android.Service.Notification.StatusBarNotification (Mono.Android): a notification as the drawer shows it.
namespace Android.Service.Notification
{
    public sealed class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, global::Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }

        public global::Android.App.Notification Notification { get; }
    }
}
