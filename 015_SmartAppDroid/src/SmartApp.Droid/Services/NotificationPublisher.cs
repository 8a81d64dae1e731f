/*
 * Broadcast receiver that posts the notification carried in the incoming intent. It reads the
 * Notification parcelable and its integer id from the extras and hands both to the system
 * NotificationManager.
 */
using Android.App;
using Android.Content;
using Android.OS;


namespace SmartApp.View.Droid.Services
{
    [BroadcastReceiver(Enabled = true)]
    public class NotificationPublisher : BroadcastReceiver
    {
        public const string NOTIFICATION_ID = "notification-id";
        public const string NOTIFICATION = "notification";

        public override void OnReceive( Context context, Intent intent )
        {

            // The "notification" extra key also serves as the system service name, which matches
            // Android's notification service name.
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService( NOTIFICATION );
            Notification notification = (Notification)intent.GetParcelableExtra( NOTIFICATION );
            // An intent without an id extra posts under id 0.
            int identifier = intent.GetIntExtra( NOTIFICATION_ID , 0 );
            notificationManager.Notify( identifier , notification );

        }
    }
}
