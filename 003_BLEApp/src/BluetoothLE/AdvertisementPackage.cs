using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Common.Logging;
using CyveZo.App.Common.DataStructures;

namespace BLE
{
    /// <summary>
    /// This Class can contain the information about the advertisement package (the ble packages that is transfered).
    /// It contains vendor specific values (like hardware platform or side information) and ble defined values.
    /// </summary>
    public class BLEAdvertisementPackage
    {
        #region Bluetooth specific

        private const int     BT_VENDER_GN                   = 0x89; // Vendor id is 137

        // Service UUID definitions to use when parsing advertisement service data
        // Note: The UUIDs are transmitted LSB

        public const ushort   ASHA_SERVICE_UUID              = 0xFDF0;
        public const ushort   GNH_SERVICE_UUID               = 0xFEFE;
        public const ushort   OTC_SERVICE_UUID               = 0xFD71;
        #endregion

        #region Types in service data fields
        private const int FIT_FITTING_DATA_TYPE          = 0x13;
        private const int SHOULD_READ_FITTING_DATA_TYPE  = 0x10;
        private const int SHORT_DEVICE_ID_TYPE           = 0x11;
        private const int COMPLETE_DEVICE_ID_TYPE        = 0x12;
        private const int ANDROID_HELPER_TYPE            = 0x16;
        #endregion

        private static ILogger logger = LogProvider.LogManager.GetLogger<BLEAdvertisementPackage>();

        #region Fields

        public bool IsGnProvider;
        public byte[] RawBytes { get; set; }
        public string ShortenedLocalName { get; set; }

        public string CompleteLocalName { get; set; }

        public List<Guid> Services { get; set; } = new List<Guid>();

        public string HardwarePlatform { get; set; }

        public byte BranRecConfig { get; set; }

        public bool IsLeftSide { get; set; }

        public byte Brand { get; set; }

        public byte DeviceReceiverConfig { get; set; }

        public byte[] Serialnumber { get; set; }

        public bool ShouldReadFittingData { get; set; }

        /// <summary>
        /// Int32.MinValue marks a device id that is not present. A parsed id has only 24 bits, so
        /// it can never equal this value.
        /// </summary>
        public Int32 ShortDeviceId { get; set; } = Int32.MinValue;

        public ulong CompleteDeviceId { get; set; }

        /// <summary>
        /// The serial bytes are padded into 8 zero bytes and read in BitConverter byte order. On
        /// little-endian hosts 01 02 03 04 05 gives 0x0504030201. A serial longer than 8 bytes
        /// makes BlockCopy throw.
        /// </summary>
        public ulong SerialnumberAsLong
        {
            get
            {
                if (Serialnumber == null) return 0;
                var serial = new byte[8];
                Buffer.BlockCopy(Serialnumber, 0, serial, 0, Serialnumber.Length);
                return BitConverter.ToUInt64(serial, 0);
            }
        }

        public string SerialnumberAsText
        {
            get
            {
                if (Serialnumber == null) return "-";
                var serial = new byte[Serialnumber.Length];
                for (int i = 0; i < Serialnumber.Length; i++)
                {
                    // Swaps the two nibbles of each byte before hex formatting, so {0x12, 0xA0}
                    // gives "210A".
                    serial[i] = (byte) ((Serialnumber[i] << 4) & 0xf0 | Serialnumber[i] >> 4);
                }

                return string.Join("", serial.Select(a => a.ToString("X2")));
            }
        }

        public UInt16 ConfigVersion { get; set; }

        public UInt16 DeviceOptions { get; set; }

        public UInt16 DeviceLabel { get; set; }

        public UInt32 ProductId { get; set; }

        public UInt32 OwnNetworkId { get; set; }

        public UInt32 OtherNetworkId { get; set; }

        public UInt32 LastFittedId { get; set; }


        public Version FirmwareVersion { get; set; }

        public byte[] RieDetectData { get; set; }

        [XmlIgnore]
        public bool IsMFiCapable { get; internal set; }

        public BLEAdvertisementFlags AdvertisementFlags { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor, which FromBytes relies on.
        /// </summary>
        public BLEAdvertisementPackage()
        {
            ShortenedLocalName = "";
            CompleteLocalName = "";
            RawBytes = new byte[0];
        }

        public BLEAdvertisementPackage(byte[] data)
        {
            RawBytes = data;
            ParseCompleteAdvertisementPackage(data);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Parsing stops silently at the first IndexOutOfRangeException or ArgumentException.
        /// Fields read before that point are kept. Manufacturer data is read only after the loop,
        /// so a bad field anywhere means it is never parsed.
        /// </summary>
        public void ParseCompleteAdvertisementPackage(byte[] advertisementData)
        {
            try
            {
                int pos = 0;

                // use a Dictionary to collect all manufacture specific advertisement data items, the data of all fields
                // of the same type should be concatenated
                var manufactureData = new Dictionary<int, byte[]>();

                // Requires room for both the length byte and the type byte.
                while (pos < advertisementData.Length - 1)
                {
                    // Advertisement fields are structured as follows: [4][3][C][D][2] where:
                    //     [4] is the number of bytes in the field following the first byte: [C] + [D] + [2]
                    //     [3] is the advertisement field data type = "Complete List of 16-bit Service UUIDs"
                    //     [C] is the field contents
                    //     [D] is the field data
                    //     [2] is the padding
                    var totalLength = advertisementData[pos++];
                    var type = advertisementData[pos++];

                    if (totalLength <= 1) // this field contains no data, just proceed to the next field
                    {
                        // With length 0, the byte just read as the type is really the next length
                        // byte, so pos steps back one. With length 1, the field is only a type
                        // byte and pos stays put.
                        pos += totalLength - 1;
                        continue;
                    }

                    // extract the contents of the this field, total length - 1 for the type
                    var data = new byte[totalLength - 1];
                    // If the field runs past the end of the buffer, Array.Copy throws
                    // ArgumentException, which ends the parse.
                    Array.Copy(advertisementData, pos, data, 0, data.Length);

                    switch (type)
                    {
                        case 0x02:
                        case 0x03: // Complete List of 16-bit Service UUIDs
                            Parse16BitServiceUUID(data);
                            break;

                        case 0x04:
                        case 0x05: // Complete List of 32-bit Service UUIDs
                            Parse32BitServiceUUID(data);
                            break;

                        case 0x06:
                        case 0x07: // Complete List of 128-bit Service UUIDs
                            Parse128BitServiceUUID(data);
                            break;

                        case 0x08: // Shortened Local Name
                            ShortenedLocalName = Encoding.UTF8.GetString(data, 0, data.Length).Replace('\0', ' ').Trim();
                            break;

                        case 0x09: // Complete Local Name
                            CompleteLocalName = Encoding.UTF8.GetString(data, 0, data.Length).Replace('\0', ' ').Trim();
                            break;

                        case 0x16: // Service Data
                            // convert from big endian/LSB convert two bytes to a 16 bit integer
                            int serviceId = ((data[1] & 0xFF) << 8) + (data[0] & 0xFF);

                            const byte ashaUuidType = 0x01;
                            byte      uuidType      = data[2];
                            // A totalLength of at least 9 gives 8 data bytes: a 2-byte service id,
                            // the type byte, then a capability byte and a 4-byte network id.
                            if (serviceId == ASHA_SERVICE_UUID && totalLength >= 9 && uuidType == ashaUuidType)
                            {
                                // Asha service specific information
                                ParseAshaCapabilities(data.Skip(3).ToArray()); // skip the ServiceId and uuidType
                            }
                            else if (serviceId == GNH_SERVICE_UUID || serviceId == OTC_SERVICE_UUID) // header service
                            {
                                // One or more length, type, data frames.
                                // Note that there might be more than one frame of the same type.
                                //
                                // Example of frame:
                                //
                                // 07 13  [00 01 02 03 04 05]
                                //
                                // 07     - Number of bytes to follow (6)
                                // 13     - Field type: fitting data
                                // 01     - device type
                                // 00     - firmwareversion
                                // 01     - side information
                                // 02     - brand information
                                // 03     - memberId
                                // 04     - receiverConfig
                                // 05     - channelMapId

                                if (totalLength >= 6)
                                {
                                    IsGnProvider = true;
                                    ParseGnhServiceData(data.Skip(2).ToArray()); // skip the ServiceId
                                }
                            }

                            break;

                        case 0xFF: // Manufacturing Specific Data
                            int companyVendorId = (data[0] & 0xFF) | ((data[1] & 0xFF) << 8);

                            // save the data, concatenate this field to any previous fields of the same company vendor id
                            if (!manufactureData.ContainsKey(companyVendorId))
                                manufactureData.Add(companyVendorId, data);
                            else
                            {
                                var previousfield = manufactureData[companyVendorId];
                                var concatenated  = new byte[previousfield.Length + data.Length - 2]; // -2 becaus. we skipt the company vendor id, we've already read that
                                Array.Copy(previousfield, 0, concatenated, 0, previousfield.Length);
                                Array.Copy(data, 2, concatenated, previousfield.Length, data.Length-2);
                                manufactureData.Remove(companyVendorId);
                                manufactureData.Add(companyVendorId, concatenated);
                            }

                            break;
                    }
                    pos += totalLength - 1;
                }

                // See the vendor bluetooth advertisement specification
                if (manufactureData.ContainsKey(BT_VENDER_GN))
                {
                    IsGnProvider = true;
                    ParseManufactureData(manufactureData[BT_VENDER_GN]);
                }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentException)
            {
            }
        }

        private void Parse16BitServiceUUID(byte[] uuids)
        {
            var uuid = new byte[2];

            for (int i = 0; i < uuids.Length;)
            {
                Array.Copy(uuids, i, uuid, 0, uuid.Length);
                i += uuid.Length;

                // The 16-bit value is placed into the Bluetooth base UUID, low byte first. For
                // example, 0F 18 gives 0000180f-0000-1000-8000-00805F9B34FB. An odd-length list
                // throws in Array.Copy and ends the parse. Duplicate UUIDs are skipped.
                var resulting_uuid = Guid.Parse($"0000{uuid[1]:x2}{uuid[0]:x2}-0000-1000-8000-00805F9B34FB");

                if (!Services.Contains(resulting_uuid))
                    Services.Add(resulting_uuid);
            }
        }

        private void Parse32BitServiceUUID(byte[] uuids)
        {
            byte[] uuid = new byte[4];

            for (int i = 0; i < uuids.Length;)
            {
                Array.Copy(uuids, i, uuid, 0, uuid.Length);
                i += uuid.Length;

                // Same as the 16-bit case, with 4 little-endian bytes filling the first group.
                var resulting_uuid = Guid.Parse($"{uuid[3]:x2}{uuid[2]:x2}{uuid[1]:x2}{uuid[0]:x2}-0000-1000-8000-00805F9B34FB");

                if (!Services.Contains(resulting_uuid))
                    Services.Add(resulting_uuid);
            }
        }

        private void Parse128BitServiceUUID(byte[] uuids)
        {
            var id = new byte[16];

            // By definition, each service UUID is 16 bytes long.  Loop through all
            // of the bytes in the advertisement and process one service ID at a time.
            for (int i = 0; i < uuids.Length;)
            {
                Array.Copy(uuids, i, id, 0, id.Length);
                i += id.Length;

                // The bytes arrive least significant first, so they are reversed. The Guid is then
                // built from a string because Guid(byte[]) would reorder the first three groups.
                Array.Reverse(id);
                var uuid = new Guid($"{id[0]:x2}{id[1]:x2}{id[2]:x2}{id[3]:x2}-{id[4]:x2}{id[5]:x2}-{id[6]:x2}{id[7]:x2}-{id[8]:x2}{id[9]:x2}-{id[10]:x2}{id[11]:x2}{id[12]:x2}{id[13]:x2}{id[14]:x2}{id[15]:x2}");

                if (!Services.Contains(uuid))
                    Services.Add(uuid);
            }
        }

        /// <summary>
        /// See the vendor bluetooth advertisement specification for parseing details.
        /// </summary>
        public void ParseManufactureData(byte[] data)
        {
            // Offsets count from the 2-byte company id, so data[2] is the first payload byte. A
            // zero there means nothing is parsed. The serial number is bytes 3 to 7.
            if (data.Length >= 8 && data[2] != 0)
            {
                HardwarePlatform = new HwPlatform(data[2]).ToString();
                Serialnumber = new[] {data[3], data[4], data[5], data[6], data[7]};
            }

            // The last read is 4 bytes at offset 27, which needs bytes up to index 30, so at least
            // 31 bytes.
            if (data.Length >= 31 && data[2] != 0)
            {
                // Bit 0 is the side, bits 1 to 3 are the brand and bits 4 to 7 are the receiver
                // config. For example, 0x35 gives left side, brand 2 and receiver config 3.
                BranRecConfig = data[8];
                IsLeftSide = (BranRecConfig & 0x1) != 0;
                Brand = (byte) ((BranRecConfig >> 1) & 0x07);
                DeviceReceiverConfig = (byte) (BranRecConfig >> 4);

                // Multi-byte values use BitConverter byte order.
                ConfigVersion = BitConverter.ToUInt16(data, 9);
                DeviceOptions = BitConverter.ToUInt16(data, 11);
                DeviceLabel   = BitConverter.ToUInt16(data, 13);
                ProductId     = BitConverter.ToUInt32(data, 15);
                OwnNetworkId  = BitConverter.ToUInt32(data, 19);


                OtherNetworkId = BitConverter.ToUInt32(data, 23);
                LastFittedId   = BitConverter.ToUInt32(data, 27);
            }
        }


        /// <summary>
        /// Frames are a length byte followed by that many bytes, the first being the type. Inside
        /// the loop, i points at the type byte. For example, with 07 13 [6 bytes] 02 10 01, the
        /// first frame is at i=1, then i+=7 lands on the length 02, and i++ reaches type 10.
        /// </summary>
        public void ParseGnhServiceData(byte[] data)
        {
            // The 2:nd advertisement data field entry is the length of the first field
            byte fieldLength = data[0];

            for (int i = 1; i < data.Length; i++) // start at position 1 because the field length is skipped
            {
                // A frame that runs past the end makes Array.Copy throw, which ends the whole
                // advertisement parse.
                var field = new byte[fieldLength];
                Array.Copy(data, i, field, 0, fieldLength);

                switch (field[0]) // the first field byte = field type
                {
                    case SHOULD_READ_FITTING_DATA_TYPE:
                        ShouldReadFittingData = true;
                        break;

                    case SHORT_DEVICE_ID_TYPE: // If table supports RED, device id is present
                        // Three big-endian bytes after the type, so 01 02 03 gives 0x010203 =
                        // 66051.
                        ShortDeviceId = field[3] | (field[2] << 8) | (field[1] << (8 * 2));
                        break;

                    case FIT_FITTING_DATA_TYPE: // fitting data
                        // The frame still starts with its type byte, so the ParseManufactureData
                        // offsets count from that byte.
                        ParseManufactureData(field); // same syntax as manufacturer data
                        break;

                    case COMPLETE_DEVICE_ID_TYPE:
                        // The 8 bytes after the type byte, in BitConverter byte order.
                        CompleteDeviceId = BitConverter.ToUInt64(field, 1);
                        break;

                    case ANDROID_HELPER_TYPE:
                        if (field.Length >= 6)
                            ParseAshaCapabilities(field.Skip(1).ToArray());
                        break;
                }

                i += fieldLength;
                // Past the end this reads 0, and the loop ends because i is already at or beyond
                // the length.
                fieldLength = data.ElementAtOrDefault(i);
            }
        }

        /// <summary>
        /// Bit 0 clear means left side. Bit 1 clear sets OtherNetworkId to 0; bit 1 set copies the
        /// own network id, read from bytes 1 to 4.
        /// </summary>
        public void ParseAshaCapabilities(byte[] data)
        {
            int capabilityByte = data[0] & 0xF;
            IsLeftSide = (capabilityByte & 0x01) == 0;
            bool networkIdType = (capabilityByte & 0x02) == 0;

            OwnNetworkId = BitConverter.ToUInt32(data, 1);
            if (networkIdType == true)
            {
                OtherNetworkId = 0;
            }
            else // we should not use the NetworkId to filter fittings.
            {
                OtherNetworkId = OwnNetworkId;
            }
        }

        /// <summary>
        /// XML-serializes the public read/write members and fields, including IsGnProvider.
        /// IsMFiCapable is excluded by XmlIgnore.
        /// </summary>
        public byte[] ToBytes()
        {
            var serializer = new XmlSerializer(typeof(BLEAdvertisementPackage));
            var stream = new MemoryStream();
            serializer.Serialize(stream, this);
            logger.Trace("Serialize the bytes");
            return stream.ToArray();
        }

        public static BLEAdvertisementPackage FromBytes(byte[] bytes)
        {
            var serializer = new XmlSerializer(typeof(BLEAdvertisementPackage));
            var stream = new MemoryStream(bytes);
            logger.Trace("Deserializing the bytes length {0} bytes {1}", bytes.Length, new LogArgumentDeferred(() => BitConverter.ToString(bytes)));
            // With DtdProcessing.Prohibit, input that contains a DTD raises an XmlException
            // instead of being processed.
            var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
            return (BLEAdvertisementPackage) serializer.Deserialize(reader);
        }
        #endregion
    }
}
