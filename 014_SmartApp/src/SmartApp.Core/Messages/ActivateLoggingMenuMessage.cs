namespace SmartApp.Core.Messages
{
    /// <summary>
    /// The logging entries of the menu are switched on (the regulatory screen's hidden gesture, or a debug build). Sent through the MessagingCenter, with its class name as the message name.
    /// </summary>
    public class ActivateLoggingMenuMessage
    {
    }
}
