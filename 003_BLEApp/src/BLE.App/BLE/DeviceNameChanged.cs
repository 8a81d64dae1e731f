/*
 * Handler type for IBLEDevice.OnDeviceNameChanged, which passes only the device.
 */
namespace BLE
{
    public delegate void DeviceNameChanged(IBLEDevice device);
}
