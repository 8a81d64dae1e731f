using MvvmCross.Plugin.Messenger;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Where the connection of a sound processor (or of both) is.
    /// </summary>
    public class ConnectStatusMessage : MvxMessage
    {
        public ConnectStatusMessage(object sender) : base(sender)
        {
        }

        public ConnectionProgressStatus Status { get; set; }

        public string DebugText { get; set; }

        public Side Side { get; set; }
    }
}
