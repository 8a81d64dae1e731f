namespace SmartApp.Core.Services.Connection
{
    public enum TrustedBondStage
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
