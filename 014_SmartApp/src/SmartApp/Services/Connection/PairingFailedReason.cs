namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// @data_structure
    /// Specifies reasons of an error during pairing or detecting to a sound processor.
    /// </summary>
    public enum PairingFailedReason
    {
        TimeElapsed,

        IncompatibleFirmware,

        // If we couldn't detect a compatble SoundProcessor, but at least one device is detected
        LikelyIncompatibleFirmware,

        NoSoundProcessorsFound,

        //@data_structure
        NonCompatibleDeviceFound,

        Unknown
    }
}
