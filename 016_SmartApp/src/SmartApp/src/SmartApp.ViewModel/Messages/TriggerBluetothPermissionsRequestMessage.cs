using MvvmCross.Plugin.Messenger;

namespace SmartApp.ViewModel.Messages
{
    /// <summary>
    /// Guided connect needs the Bluetooth permissions: the platform should ask for them.
    /// </summary>
    public class TriggerBluetothPermissionsRequestMessage : MvxMessage
    {
        public TriggerBluetothPermissionsRequestMessage(object sender) : base(sender)
        {
        }
    }
}
