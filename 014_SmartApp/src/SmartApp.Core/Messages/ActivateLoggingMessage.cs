namespace SmartApp.Core.Messages
{
    /// <summary>
    /// The user asked to show or hide the log panel on the home screen. Sent through the MessagingCenter, with its class name as the message name.
    /// </summary>
    public class ActivateLoggingMessage
    {
    }
}
