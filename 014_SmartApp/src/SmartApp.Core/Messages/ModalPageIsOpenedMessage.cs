namespace SmartApp.Core.Messages
{
    /// <summary>
    /// A modal page was pushed on the shell. Sent through the MessagingCenter, with its class name as the message name.
    /// </summary>
    public class ModalPageIsOpenedMessage
    {
    }
}
