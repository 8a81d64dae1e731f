/*
 * Lists trusted bond phases from None through connecting, bonding and boot to TrustedConnected,
 * numbered 0 to 7.
 */
namespace Model
{
    public enum ConnectionManagerTrustedBondPhase
    {
        None,
        Connecting,
        NotTrustedConnected,
        StartingTrustedBond,
        WaitingForBoot,
        BootingDisconnected,
        BootingNotTrustedConnected,
        TrustedConnected,
        /// <summary>
        /// The four aliases add no values; for example BondLost compares equal to
        /// BootingNotTrustedConnected (6).
        /// </summary>
        NoConnection = None,
        DeviceConnected = NotTrustedConnected,
        BondLost = BootingNotTrustedConnected,
        BondLostReconnecting = BootingDisconnected
    }
}
