/*
 * Lists firmware update idle results: NotIdle during an update, Ok on success, otherwise a failure
 * reason.
 */
namespace Model
{
    public enum FirmwareUpdateManagerFirmwareUpdateIdleStatus
    {
        NotIdle,
        FailedWrongArgument,
        FailedInvalidOperation,
        FailedInvalidState,
        FailedWrongRFUPackage,
        FailedBluetoothOff,
        FailedHINotFoundInDFUMode,
        FailedHIDisconnected,
        FailedTrustedBondEstablishment,
        FailedCertificateError,
        FailedChunkError,
        FailedUpdateCompleteError,
        FailedRebootError,
        FailedUnexpectedError,
        FailedTimeout,
        /// <summary>
        /// Ok is 15 and FailedPostInstallationReboot follows at 16, so no single range test
        /// separates success from failure.
        /// </summary>
        Ok,
        FailedPostInstallationReboot
    }
}
