// Stand-in for AndroidX.Core.App.NotificationCompat (Xamarin.AndroidX.Core): the builder of a platform Notification.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public const int BadgeIconSmall = 1;

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            /// <summary>
            /// The context argument is ignored in this stub, whereas the AndroidX builder keeps it
            /// and uses it when it builds the notification.
            /// </summary>
            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.Flags = autoCancel ? _notification.Flags | NotificationFlags.AutoCancel : _notification.Flags & ~NotificationFlags.AutoCancel;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Extras.PutString(Notification.ExtraTitle, title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Extras.PutString(Notification.ExtraText, text);
                return this;
            }

            public Builder SetNumber(int number)
            {
                _notification.Number = number;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.Icon = icon;
                return this;
            }

            public Builder SetBadgeIconType(int icon)
            {
                _notification.BadgeIconType = icon;
                return this;
            }

            /// <summary>The notification as set so far (a copy: the builder can go on).</summary>
            public Notification Build()
            {
                var notification = new Notification
                {
                    ChannelId = _notification.ChannelId,
                    Number = _notification.Number,
                    Icon = _notification.Icon,
                    BadgeIconType = _notification.BadgeIconType,
                    Flags = _notification.Flags
                };
                notification.Extras.PutString(Notification.ExtraTitle, _notification.Extras.GetString(Notification.ExtraTitle));
                notification.Extras.PutString(Notification.ExtraText, _notification.Extras.GetString(Notification.ExtraText));
                return notification;
            }
        }
    }
}
