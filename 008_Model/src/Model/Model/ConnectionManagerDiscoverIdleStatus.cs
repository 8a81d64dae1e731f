/*
 * Lists why discovery is idle: NotIdle while it runs, a success, a set of failure reasons, or a
 * lost trusted connection.
 */
namespace Model
{
    public enum ConnectionManagerDiscoverIdleStatus
    {
        NotIdle,
        OkCompleteSystem,
        FailedBluetoothOff,
        FailedNoPairedHIs,
        FailedUnsupportedHIs,
        FailedTrustedBondAuthNotAccepted,
        FailedTrustedBondAuthBlocked,
        FailedHIsDisconnected,
        FailedUnexpectedError,
        FailedTimeout,
        FailedUnauthorized,
        TrustedConnectionLost,
        /// <summary>
        /// These aliases reuse earlier values, so Succeeded equals OkCompleteSystem and one switch
        /// cannot have a case for both.
        /// </summary>
        Succeeded = OkCompleteSystem,
        TimedOut = FailedTimeout,
        Failed = FailedUnexpectedError,
        BluetoothStateOff = FailedBluetoothOff
    }
}
