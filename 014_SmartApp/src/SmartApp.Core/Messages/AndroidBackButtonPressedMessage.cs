namespace SmartApp.Core.Messages
{
    /// <summary>
    /// The Android back button was pressed. Sent through the MessagingCenter, with its class name as the message name.
    /// </summary>
    public class AndroidBackButtonPressedMessage
    {
    }
}
