/*
 * Handler type for IBLEDevice.OnRSSIReceived, passing the device and the RSSI as a float.
 */
namespace BLE
{
    public delegate void RSSINotify(IBLEDevice device, float rssi);
}
