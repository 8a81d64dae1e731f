/*
 * Lists firmware update manager states, with Initialising as the default zero value.
 */
namespace Model
{
    public enum FirmwareUpdateManagerState
    {
        Initialising,
        AwaitingRecovery,
        Idle,
        ApplyingFirmwareUpdate
    }
}
