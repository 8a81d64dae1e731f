using System;
using System.Linq;
using CyveZo.XPlatform.Transform.Parsers;
using Newtonsoft.Json;

namespace Model
{
    /// <summary>
    /// What identifies a hearing instrument and its firmware. The platform flags come from the product code in
    /// <see cref="DeviceName"/>; versions come from the firmware revision, whose trailing digits read in pairs give the
    /// firmware version (D1C01080101 is 1.8.1.1): its major version is the one the cloud data (TDI) must match, and the whole
    /// version is the configuration (CDI) version.
    /// </summary>
    public struct HearingInstrumentInfo
    {
        /// <summary>
        /// Declared so the property initializers run on new(). default(HearingInstrumentInfo) skips
        /// them and leaves HIID and the strings null, which SanityCheck reports as false.
        /// </summary>
        public HearingInstrumentInfo()
        {
        }

        public ulong BluetoothAddress { get; set; }
        public byte[] HIID { get; set; } = new byte[20];
        public string FirmwareRevision { get; set; } = "";
        public string ModelNumber { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string OwnId { get; set; } = "";
        public string OtherId { get; set; } = "";
        public uint DeviceId { get; set; }
        public string DeviceName { get; set; } = "";
        public ushort PrivateLabelId { get; set; }

        /// <summary>
        /// Built anew from DeviceName on each read, so every platform and form-factor flag below
        /// parses the name again.
        /// </summary>
        [JsonIgnore] public ProductInformation ProductInfo => new ProductInformation(DeviceName);

        [JsonIgnore] public bool IsP5 => ProductInfo.Platform == ProductInformationPlatform.Palpatine5;
        [JsonIgnore] public bool IsP6 => ProductInfo.Platform == ProductInformationPlatform.Palpatine6;
        [JsonIgnore] public bool IsD1 => ProductInfo.Platform == ProductInformationPlatform.Dooku1;
        [JsonIgnore] public bool IsD2 => ProductInfo.Platform == ProductInformationPlatform.Dooku2;
        [JsonIgnore] public bool IsAtLeastDooku => ProductInfo.Platform >= ProductInformationPlatform.Dooku1;
        [JsonIgnore] public bool IsAtLeastDooku2 => ProductInfo.Platform >= ProductInformationPlatform.Dooku2;
        [JsonIgnore] public bool IsOTC => ProductInfo.FormFactor == ProductInformationFormFactor.OTC;
        /// <summary>
        /// Empty, non-numeric, negative or over-long serials all give 0.
        /// </summary>
        [JsonIgnore] public ulong SerialNumberAsLong => ulong.TryParse(SerialNumber, out var serial) ? serial : 0;

        public bool IsPrivateLabel() => PrivateLabelId != 0;

        public bool SanityCheck() => HIID != null && HIID.Length == 20 && FirmwareRevision != null && DeviceName != null;

        public HearingInstrumentInfo Clone()
        {
            // The struct copy still shares the HIID array, so only that array needs copying; the
            // strings are immutable.
            var clone = this;
            clone.HIID = (byte[])HIID?.Clone();
            return clone;
        }

        public static HearingInstrumentInfo Default() => new HearingInstrumentInfo();

        public static bool CompareHIIDs(byte[] first, byte[] second) => first != null && second != null && first.SequenceEqual(second);

        public static Version GetFirmwareVersion(string firmwareRevision)
        {
            // Null is read as empty, and a revision that does not parse becomes 0.0. Two
            // unparsable revisions therefore compare equal in the checks below.
            return DeviceFirmwareVersionParser.TryParseFirmwareVersionString(firmwareRevision ?? "", out var version) ? version : new Version(0, 0);
        }

        public static Version GetTDIVersion(string firmwareRevision) => GetFirmwareVersion(firmwareRevision);

        public static ushort ConvertFirmwareToConfigVersion(string firmwareRevision)
        {
            var version = GetFirmwareVersion(firmwareRevision);
            // Major goes in the high byte and minor in the low one, so version 1.8 gives 0x0108
            // (264). A minor over 255 keeps only its low byte, and a major over 255 is cut off by
            // the ushort cast.
            return (ushort)((version.Major << 8) | (version.Minor & 0xFF));
        }

        public static bool TDIMajorAreEqual(string first, string second) => GetTDIVersion(first).Major == GetTDIVersion(second).Major;

        public static bool TDIMinorsAreEqual(string first, string second) => GetTDIVersion(first).Minor == GetTDIVersion(second).Minor;

        public static bool CDIVersionIsEqual(string first, string second) => GetFirmwareVersion(first) == GetFirmwareVersion(second);

        /// <summary>The firmware's configuration (CDI) version number, or its feature (FDI) one.</summary>
        public static int GetFWVersionToCDIOrFDIVersion(string firmwareRevision, bool cdi)
        {
            var version = GetFirmwareVersion(firmwareRevision);
            return cdi ? version.Major : version.Minor;
        }
    }
}
