namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Specifies the update state of the device.
    /// </summary>
    public enum DeviceUpdateState
    {
        /// <summary>
        /// Initial state.
        /// </summary>
        Unknown,

        /// <summary>
        /// Microphone attenuation property has changed.
        /// </summary>
        MicrophoneVolumeChange,

        /// <summary>
        /// Streaming attenuation property has changed.
        /// </summary>
        StreamingVolumeChange,

        /// <summary>
        /// Mute property is about to changed
        /// </summary>
        MuteWillChange,

        MuteChange,

        /// <summary>
        /// Active program property has changed.
        /// </summary>
        ProgramDidChange,

        /// <summary>
        /// Active program property is about to change.
        /// </summary>
        ProgramWillChange,

        /// <summary>
        /// Rssi property has been updated.
        /// </summary>
        RssiChange,

        /// <summary>
        /// Battery level property has been updated.
        /// </summary>
        BatteryChange,

        /// <summary>
        /// Live listen flag has been changed.
        /// </summary>
        LiveListenChange,

        ActiveProgramChanging,

        ActiveProgramChanged,

        /// <summary>
        /// If API are NOT synchronized.
        /// </summary>
        Synchronizing,

        /// <summary>
        /// If API are synchronized.
        /// </summary>
        Synchronized,

        /// <summary>
        /// If a data log property has been updated.
        /// </summary>
        DataLogChanged,

        /// <summary>A sound processor has been initialized.</summary>
        InitializationCompleted,

        /// <summary>The firmware of a sound processor is compatible with a firmware update.</summary>
        FirmwareUpdateCompatibleFirmware,

        /// <summary>The firmware of a sound processor is not compatible with a firmware update.</summary>
        FirmwareUpdateIncompatibleFirmware,

        /// <summary>
        /// A signal is being played on the sound processors (SimulateSignalsView), and it has ended.
        /// </summary>
        DEVICE_SIMULATING_SIGNAL,

        DEVICE_SIMULATIONG_SIGNAL_ENDED,

        BatteryLevel = BatteryChange,
        BatteryLevelChanged = BatteryChange,
        Rssi = RssiChange,
        VolumeChanged = MicrophoneVolumeChange,
        StreamingChanged = StreamingVolumeChange
    }
}
