/*
 * A payload published through the MvvmCross messenger that carries its sender and an optional
 * free-text DebugText.
 */
using MvvmCross.Plugin.Messenger;

namespace SmartApp.Core.Services.Connection
{
    public class UnpairDeviceMessage : MvxMessage
    {
        public UnpairDeviceMessage(object sender) 
            : base(sender) 
        {
        }
            
        public string DebugText { get; set; }
    }
}
