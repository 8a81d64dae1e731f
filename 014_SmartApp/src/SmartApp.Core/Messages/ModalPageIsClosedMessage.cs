namespace SmartApp.Core.Messages
{
    /// <summary>
    /// The last modal page of the shell was popped. Sent through the MessagingCenter, with its class name as the message name.
    /// </summary>
    public class ModalPageIsClosedMessage
    {
    }
}
