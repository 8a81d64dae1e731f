/*
 * Handler type for IBLEDevice.OnDeviceStateChanged, which passes only the device.
 */
using BLE;

namespace BLE
{
    public delegate void DeviceStateChanged(IBLEDevice device);
}
