/*
 * Callback given to IBLEManager.StartScanning, receiving the device, its advertisement data and
 * its RSSI.
 */
namespace BLE
{
    public delegate void FoundScannedDevice(IBLEDevice device, BLEAdvertisementPackage advertismentData, int rssi);
}
