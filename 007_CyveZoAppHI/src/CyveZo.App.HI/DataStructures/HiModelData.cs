using System;
using System.Linq;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.App.HI.DataStructures
{
    /// <summary>
    /// The brand/receiver-configuration byte: side in bit 0, brand in bits 1 to 3 (the receiver configuration above is not read).
    /// </summary>
    public struct BrandRecConfiguration
    {
        public BrandRecConfiguration(byte value)
        {
            IsLeftSide = (value & 0x1) != 0;
            Brand = (Brand)((value >> 1) & 0x07);
        }

        public bool IsLeftSide { get; }

        public Brand Brand { get; }
    }

    /// <summary>
    /// The configuration version of the firmware: major in the high byte, minor in the low one.
    /// </summary>
    public class FirmwareRevisionInfo
    {
        public FirmwareRevisionInfo(ushort configVersion)
        {
            VersionWithoutFormat = $"{configVersion >> 8}.{configVersion & 0xFF}";
        }

        public string VersionWithoutFormat { get; }
    }

    /// <summary>
    /// The identity of a fitted hearing instrument: the fitting-data record laid out as the manufacturer data of
    /// its advertisement (BLEAdvertisementPackage.ParseManufactureData), less the record type byte. A record too
    /// short to hold it gives an empty identity (brand NotSet, ids 0).
    /// </summary>
    public class HiModelData
    {
        private const int RecordLength = 30;
        private readonly byte[] _serialnumber;

        public HiModelData(byte[] record)
        {
            if (record == null || record.Length < RecordLength || record[1] == 0)
            {
                record = new byte[RecordLength];
            }

            _serialnumber = record.Skip(2).Take(5).ToArray();
            BrandRecConfig = new BrandRecConfiguration(record[7]);
            FwRevision = new FirmwareRevisionInfo(BitConverter.ToUInt16(record, 8));
            ProductId = BitConverter.ToUInt32(record, 14);
            OwnNetworkId = BitConverter.ToUInt32(record, 18);
            OtherNetworkId = BitConverter.ToUInt32(record, 22);
        }

        public BrandRecConfiguration BrandRecConfig { get; }

        public FirmwareRevisionInfo FwRevision { get; }

        public uint ProductId { get; }

        public uint OwnNetworkId { get; }

        public uint OtherNetworkId { get; }

        /// <summary>The serial number in hex with the nibbles of each byte swapped, as advertisements show it.</summary>
        public string SerialNoAsText => string.Concat(_serialnumber.Select(b => ((byte)((b << 4) | (b >> 4))).ToString("X2")));
    }
}
