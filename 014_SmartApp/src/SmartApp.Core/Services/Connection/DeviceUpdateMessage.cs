using MvvmCross.Plugin.Messenger;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// The sound processors' settings changed or are being synchronized; Side names the one concerned, where one is.
    /// </summary>
    public class DeviceUpdateMessage : MvxMessage
    {
        public DeviceUpdateMessage(object sender) : base(sender)
        {
        }

        public DeviceUpdateState Status { get; set; }

        public Side Side { get; set; }
    }
}
