/*
 * Connection and pairing states; CONNECTING is an alias of Connecting.
 */
namespace BLE
{
    public enum BLEDeviceState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        CONNECTING = Connecting,
        PAIRING = 3,
        PAIRED = 4,
    }
}
