using Android.Bluetooth.LE;

namespace BLE.Droid
{
    /// <summary>
    /// Hands each scan result of the Android scanner to <see cref="BLEDroidManager.OnLeScan"/>.
    /// </summary>
    class BLEDroidScanCallback : ScanCallback
    {
        private readonly BLEDroidManager _manager;

        internal BLEDroidScanCallback(BLEDroidManager manager)
        {
            _manager = manager;
        }

        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            _manager.OnLeScan(result.Device, result.Rssi, result.ScanRecord.GetBytes(), result.ScanRecord.AdvertiseFlags, result.IsConnectable);
        }
    }
}
