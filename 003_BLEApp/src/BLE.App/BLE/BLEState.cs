/*
 * Adapter states where alias names share values; for example, PoweredOn and Enabled both equal On
 * (2).
 */
namespace BLE
{
    public enum BLEState
    {
        Unknown = 0,
        Off = 1,
        On = 2,
        Unauthorized = 3,
        BluetoothOn = On,
        Enabled = On,
        PoweredOn = On,
        PoweredOff = Off,
        NotPermitted = Unauthorized,
        Unsupported = 4,
    }
}
