/*
 * Declares a callback receiving FirmwareUpdateRecoveryInfo, the type of IFirmwareUpdateManager's
 * recovery-required event.
 */
namespace Model
{
    public delegate void FirmwareUpdateRecoveryRequired(FirmwareUpdateRecoveryInfo firmwareUpdateRecoveryInfo);
}
