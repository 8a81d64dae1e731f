using MvvmCross.Plugin.Messenger;
using SmartApp.Core.Services.Connection;

namespace SmartApp.Core.Messages
{
    /// <summary>
    /// Demo mode was switched on or off.
    /// </summary>
    public class DemoModeStatusMessage : MvxMessage
    {
        public DemoModeStatusMessage(object sender, DemoModeState state) : base(sender)
        {
            State = state;
        }

        public DemoModeState State { get; }
    }
}
