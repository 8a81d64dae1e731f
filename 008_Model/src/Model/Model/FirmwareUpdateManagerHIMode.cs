/*
 * Results of IFirmwareUpdateManager's HI mode queries: found in DFU or normal mode, not found, or
 * still connecting.
 */
namespace Model
{
    public enum FirmwareUpdateManagerHIMode
    {
        HIFoundInDFUMode,
        HIFoundInNormalMode,
        HINotFound,
        HIStillInConnectingMode
    }
}
