/*
 * Holds what a BLE scan learned about one hearing instrument: its side, own and other network IDs,
 * identity fields, device handle, and an RSSI averaged over the latest three samples. AddRssi
 * fills a ring buffer that the Rssi getter reads. UpdateAdvertisementData copies IDs and
 * capability flags from an advertisement package. Equality and hash code both use only Uuid, so
 * two items with the same Uuid match in sets and dictionaries whatever their other fields hold.
 */
using BLE;
using CyveZo.XPlatform.BleIdentifier;
using Common.Logging;
using Model;
using System;
using System.Linq;

namespace CyveZo.App.Model.Managers.Scanning
{
    public class BleScanHiItem : IEquatable<BleScanHiItem>
    {
        /// <summary>
        /// Total number of samples ever added. It is not capped: it picks the ring slot by modulo
        /// and is capped by Math.Min when averaging.
        /// </summary>
        private int _rssiCount;
        /// <summary>
        /// Ring buffer of the last three RSSI readings. Older readings are overwritten in place.
        /// </summary>
        private readonly int[] _rssis = new int[3];

        public BleScanHiItem()
        {
        }

        public BleScanHiItem(HearingInstrumentSide side)
        {
            Side = side;
        }

        public HearingInstrumentSide Side { get; set; }

        public ulong OwnId { get; set; }

        public ulong OtherId { get; set; }

        public Guid Uuid { get; set; }

        public string Name { get; set; }

        public IBLEDevice Device { get; set; }

        public byte BrandId { get; set; }

        public uint ProductId { get; set; }

        public string ProductIdName { get; set; }

        public bool IsRechargeable { get; set; }

        /// <summary>
        /// Mean of the stored samples. After -60 and -70 it is -130/2 = -65. After -60, -70, -80
        /// and -50, the fourth sample overwrites slot 0, giving (-50-70-80)/3 ≈ -66.67. With no
        /// samples, count is 0 and the float division returns NaN.
        /// </summary>
        public float Rssi
        {
            get
            {
                var sum = 0;
                var count = Math.Min(_rssis.Length, _rssiCount);

                for (int i = 0; i < count; i++)
                {
                    sum = sum + _rssis[i];
                }

                return sum / (float)count;
            }
        }

        public string FirmwareRevision { get; set; }

        public string ModelNumber { get; set; }

        public string SerialNumber { get; set; }
        
        public bool IsRandomResolvable { get; set; }

        public void AddRssi(int rssi)
        {
            _rssis[_rssiCount++ % _rssis.Length] = rssi;
        }

        public void UpdateAdvertisementData(BLEAdvertisementPackage advertisementData)
        {
            OwnId = advertisementData.OwnNetworkId;
            OtherId = advertisementData.OtherNetworkId;
            IsRandomResolvable = advertisementData.ShouldReadFittingData;
            IsMFiCapable = advertisementData.IsMFiCapable;
            // A package without advertisement flags is treated as connectable.
            IsConnectable = advertisementData.AdvertisementFlags?.IsConnectable ?? true;
        }

        /// <summary>
        /// Only Uuid is compared, which keeps this consistent with GetHashCode below.
        /// </summary>
        public bool Equals(BleScanHiItem other)
        {
            if (other == null)
            {
                return false;
            }

            return Uuid == other.Uuid;
        }

        public virtual bool IsMissing { get; set; }

        public bool IsP4P5 { get; set; }

        public bool IsConnectable { get; set; }

        public bool IsMFiCapable { get; internal set; }

        public override int GetHashCode()
        {
            return Uuid.GetHashCode();
        }
    }
}
