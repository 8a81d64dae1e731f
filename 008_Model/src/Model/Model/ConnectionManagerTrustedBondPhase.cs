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
        TrustedConnected
    }
}
