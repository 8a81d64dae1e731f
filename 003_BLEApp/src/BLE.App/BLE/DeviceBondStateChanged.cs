/*
 * Handler type for IBLEDevice.OnDeviceBondStateChanged, which passes only the device.
 */
namespace BLE
{
    public delegate void DeviceBondStateChanged(IBLEDevice device);
}
