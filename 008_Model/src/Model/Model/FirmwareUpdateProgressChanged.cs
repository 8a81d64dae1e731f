/*
 * Declares a callback receiving a FirmwareUpdateProgress, the type of IFirmwareUpdateManager's
 * progress event.
 */
namespace Model
{
    public delegate void FirmwareUpdateProgressChanged(FirmwareUpdateProgress firmwareUpdateProgress);
}
