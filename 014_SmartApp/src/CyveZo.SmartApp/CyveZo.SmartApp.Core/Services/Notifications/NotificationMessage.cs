/*
 * A payload published through the MvvmCross messenger that carries a text, a value string and a
 * NotificationMessageType, all set after construction.
 */
using MvvmCross.Plugin.Messenger;
using SmartApp.Core.Enumerations;

namespace SmartApp.Core.Services.Notifications
{
    public class NotificationMessage : MvxMessage
    {
        public NotificationMessage(object sender)
            : base(sender)
        {
        }
        
        public string Text { get; set; }

        public string Value { get; set; }

        public NotificationMessageType MessageType { get; set; }
    }
}
