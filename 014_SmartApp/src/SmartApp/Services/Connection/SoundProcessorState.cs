namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// State of one, or many, sound processors connection state.
    /// </summary>
    public enum SoundProcessorState
    {
        Connecting,
        Connected,
        Disconnecting,
        Disconnected,
        Paired,
        Detected,
        FittingModeRequested,
    }
}
