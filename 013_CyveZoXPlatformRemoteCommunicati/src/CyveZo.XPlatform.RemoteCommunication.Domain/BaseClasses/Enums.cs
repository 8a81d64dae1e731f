namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// The side that sent a <see cref="CommandRoot"/>.
    /// </summary>
    public enum CommandOrigin
    {
        Central,
        Peripheral
    }

    /// <summary>
    /// Who a message is for: BLE messages are served once the system is ready,
    /// messages for the peripheral itself in any state.
    /// </summary>
    public enum MessageOwner
    {
        Ble,
        PeripheralOnly
    }

    public enum ResponseErrors
    {
        NoError,
        Other,
        OtherError = Other,
        Unknown,
        InternalServerError,
        RequestNotAllowed,
        InsufficientAuthentication
    }

    public enum RemoteCommunicationSystemState
    {
        Initializing,
        Ready,
        Resetting,
        Failure
    }
}
