namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// @data_structure
    /// Specifies reasons of an error during connection to a sound processor.
    /// </summary>
    public enum ConnectionProgressStatus
    {
        Unknown,

        // Started searching for sound processors.
        Searching,

        // App found sound processor devices and stop scanning, however sound processors were not usable.
        NoDevicesFound,

        // Connection process is running.
        Connecting,

        // App is connected to sound processors and communication is ready.
        Connected,

        // The app isn't connected to a sound processor in the current session.
        Disconnected,

        // The app tried to connect to the sound processors but the connection has failed.
        Failed,

        // Devices was fitted :).
        SynchronizationPerformed,

        // "Yea, you are up to data. You can go..."
        SynchronizationPerformedNoProgramChanged,

        RefittingStarted,

        RefittingFinished,

        BluetoothStateOff,

        Idle,

        ShouldConnect,

        None = Unknown,
        ConnectingSoundProcessor = Connecting,
        DevicesConnecting = Connecting,
        ConnectFailed = Failed,
        DeviceNotFound = NoDevicesFound,
        Synchronized = Connected,
        SynchronisedDifferentConnectedSoundProcessors = SynchronizationPerformed,
        NoUdpProgramsAvailable = SynchronizationPerformedNoProgramChanged
    }
}
