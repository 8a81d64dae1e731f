using MvvmCross.Plugin.Messenger;

namespace SmartApp.Core.Services.Connection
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
