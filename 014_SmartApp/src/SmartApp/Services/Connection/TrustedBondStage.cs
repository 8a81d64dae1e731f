/*
 * Stages of the trusted-bond procedure in declaration order, from None (0) to Failed (14).
 * Established and TrustedBondSetupFailedAfterRetry are aliases of TrustedConnected and Failed.
 */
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
        TrustedConnected,
        Stage2,
        Stage4,
        Stage5,
        Stage6,
        Stage7A,
        Stage7B,
        Failed,
        Established = TrustedConnected,
        TrustedBondSetupFailedAfterRetry = Failed
    }
}
