namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Bluetooth low energy connection states.
    /// </summary>
    public enum ConnectionChangeReason
    {
        /// <summary>
        /// Peripheral is connecting to central.
        /// </summary>
        Connecting,

        /// <summary>
        /// Peripheral has successfully connected to central.
        /// </summary>
        Connected,

        /// <summary>
        /// An unexpected disconnect had occured.
        /// </summary>
        ConnectionLost
    }
}
