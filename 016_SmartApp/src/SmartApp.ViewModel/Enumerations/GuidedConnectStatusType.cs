/*
 * Lists the stages and outcomes of a guided sound-processor connect flow, then gives each one a
 * second, screen-facing name that shares its underlying value.
 */
namespace SmartApp.ViewModel.Enumerations
{
    public enum GuidedConnectStatusType
    {
        /// <summary>
        /// None is 0 and the default of an unset field; later members count up by one, ending with
        /// SoundProcessorConnectionSuccess at 13.
        /// </summary>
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
        SoundProcessorConnectionSuccess,

        // The names GuidedConnectView shows its sub-screens under.
        Reset = BluetoothOfError,
        SPRestart = SoundProcessorPairingProgress,
        SPPair = SoundProcessorPairingAndroid,
        /// <summary>
        /// The aliases do not follow declaration order: SPPairConnecting is 6, while
        /// SPCBAccessRestricted is 4.
        /// </summary>
        SPPairConnecting = SoundProcessorPairingFailed,
        SPCBAccessRestricted = SoundProcessorNotPairedErroriOS,
        SPRestarted = SoundProcessorNeedsRestartToDetectAndroid,
        TrustedConnection = TrustedBondRequired,
        PairingRequest = StartBondProcedure,
        TrustedBondingFailed = TrustedBondFailedError,
        SPProgramming = SoundProcessorDetectSuccess,
        SPDetectAndConnectTimeout = SoundProcessorDetectError,
        AppSynchronisedFail = SoundProcessorConnectionError,
        AppSynchronised = SoundProcessorConnectionSuccess,
        /// <summary>
        /// ConnectFlowFinished equals None, so the two compare equal, a switch cannot list both as
        /// cases, and ToString may return either name.
        /// </summary>
        ConnectFlowFinished = None
    }
}
