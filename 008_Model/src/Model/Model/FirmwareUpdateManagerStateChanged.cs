/*
 * Declares a callback receiving the new manager state, the type of IFirmwareUpdateManager's state
 * change event.
 */
namespace Model
{
    public delegate void FirmwareUpdateManagerStateChanged(FirmwareUpdateManagerState firmwareUpdateManagerState);
}
