// Stand-in for Android.Bluetooth.LE (Mono.Android): a scan reports every simulated instrument in range,
// once each advertising interval, on the main looper, until it is stopped.
using System.Collections.Generic;
using System.Threading;
using Android.OS;
using Simulation;

namespace Android.Bluetooth.LE
{
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        private const int AdvertisingIntervalMs = 100;
        private readonly Dictionary<ScanCallback, Timer> _scans = new Dictionary<ScanCallback, Timer>();

        internal BluetoothLeScanner()
        {
        }

        public void StartScan(ScanCallback callback)
        {
            lock (_scans)
            {
                // A repeated start with the same callback is silently ignored here, whereas
                // Android reports it through OnScanFailed with the already-started error, a method
                // this stub's ScanCallback lacks.
                if (_scans.ContainsKey(callback))
                {
                    return;
                }
                _scans[callback] = new Timer(_ => Report(callback), null, 0, AdvertisingIntervalMs);
            }
        }

        public void StopScan(ScanCallback callback)
        {
            lock (_scans)
            {
                if (_scans.Remove(callback, out var timer))
                {
                    timer.Dispose();
                }
            }
        }

        private void Report(ScanCallback callback)
        {
            foreach (var instrument in SimulatedInstrument.InRange)
            {
                var result = new ScanResult(new BluetoothDevice(instrument.Address), instrument.Rssi,
                    new ScanRecord(instrument.AdvertisementRecord, instrument.AdvertiseFlags), true);
                new Handler(Looper.MainLooper).Post(() =>
                {
                    bool scanning;
                    lock (_scans)
                    {
                        scanning = _scans.ContainsKey(callback);
                    }
                    if (scanning && BluetoothAdapter.DefaultAdapter.State == State.On)
                    {
                        callback.OnScanResult(ScanCallbackType.AllMatches, result);
                    }
                });
            }
        }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }
    }

    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi, ScanRecord scanRecord, bool isConnectable)
        {
            Device = device;
            Rssi = rssi;
            ScanRecord = scanRecord;
            IsConnectable = isConnectable;
        }

        public BluetoothDevice Device { get; }
        public int Rssi { get; }
        public ScanRecord ScanRecord { get; }
        public bool IsConnectable { get; }
    }

    public sealed class ScanRecord : Java.Lang.Object
    {
        private readonly byte[] _bytes;

        internal ScanRecord(byte[] bytes, int advertiseFlags)
        {
            _bytes = bytes;
            AdvertiseFlags = advertiseFlags;
        }

        public int AdvertiseFlags { get; }

        public byte[] GetBytes() => (byte[])_bytes.Clone();
    }
}
