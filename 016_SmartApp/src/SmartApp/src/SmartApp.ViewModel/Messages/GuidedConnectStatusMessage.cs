/*
 * Messenger message carrying a guided-connect status, which publishers set after constructing it
 * with the sender.
 */
using MvvmCross.Plugin.Messenger;
using SmartApp.ViewModel.Enumerations;

namespace SmartApp.ViewModel.Messages
{
    public class GuidedConnectStatusMessage : MvxMessage
    {
        public GuidedConnectStatusMessage(object sender) : base(sender)
        {
        }

        public GuidedConnectStatusType GuidedConnectStatus { get; set; }
    }
}
