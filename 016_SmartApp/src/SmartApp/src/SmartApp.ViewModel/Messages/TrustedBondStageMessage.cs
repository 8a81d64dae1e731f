/*
 * Messenger message carrying a trusted bond phase, which the publisher sets after constructing it
 * with the sender.
 */
using MvvmCross.Plugin.Messenger;
using SmartApp.ViewModel.Enumerations;

namespace SmartApp.ViewModel.Messages
{
    public class TrustedBondStageMessage : MvxMessage
    {
        public TrustedBondStageMessage(object sender) : base(sender)
        {
        }

        public TrustedBondPhase TrustedBondPhase { get; set; }
    }
}
