namespace SmartApp.ViewModel.Enumerations
{
    public enum GuidedConnectStatusType
    {
        None,
        BluetoothOfError,
        SoundProcessorPairingProgress,
        SoundProcessorPairingAndroid,
        SoundProcessorNotPairedErroriOS,
        SoundProcessorNeedsRestartToDetectAndroid,
        SoundProcessorPairingFailed,
        StartBondProcedure,
        TrustedBondRequired,
        TrustedBondFailedError,
        SoundProcessorDetectSuccess,
        SoundProcessorDetectError,
        SoundProcessorConnectionError,
        SoundProcessorConnectionSuccess
    }
}
