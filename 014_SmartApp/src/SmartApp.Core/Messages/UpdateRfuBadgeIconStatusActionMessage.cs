using MvvmCross.Plugin.Messenger;

namespace SmartApp.Core.Messages
{
    /// <summary>
    /// The firmware update badges (menu and app icon) should show again whether an update is available.
    /// </summary>
    public class UpdateRfuBadgeIconStatusActionMessage : MvxMessage
    {
        public UpdateRfuBadgeIconStatusActionMessage(object sender) : base(sender)
        {
        }
    }
}
