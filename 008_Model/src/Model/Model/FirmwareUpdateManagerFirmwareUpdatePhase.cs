/*
 * Lists firmware update phases, numbered Idle 0 to PostInstallationReboot 7 in declaration order.
 */
namespace Model
{
    public enum FirmwareUpdateManagerFirmwareUpdatePhase
    {
        Idle,
        Initialising,
        SwitchingToDFUMode,
        WritingCertificate,
        WritingChunks,
        CompletingUpdate,
        SwitchingToNormalMode,
        PostInstallationReboot
    }
}
