// Part of the simulated hearing instruments (a device, behind the Android Bluetooth stand-in): the plain data an
// instrument is built from (Simulation/Instruments/*.json): what it advertises and the GATT database it serves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Bluetooth;

namespace Simulation
{
    public class InstrumentDescription
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int Rssi { get; set; } = -60;
        public int MaxMtu { get; set; } = 247;
        public AdvertisementDescription Advertisement { get; set; } = new AdvertisementDescription();
        public List<ServiceDescription> Services { get; set; } = new List<ServiceDescription>();

        /// <summary>
        /// A hearing instrument: the GATT description of its platform (007's GATT/Descriptions/&lt;Platform&gt;.json) and what
        /// it holds, by property class (in hex, or as text), the names of its programs, its passcode and security.
        /// </summary>
        public string Platform { get; set; }
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Texts { get; set; } = new Dictionary<string, string>();
        public List<string> ProgramNames { get; set; } = new List<string>();
        /// <summary>Properties whose new value the instrument notifies when the app writes it</summary>
        public List<string> Echo { get; set; } = new List<string>();
        public string Passcode { get; set; }
        public int PasscodeAttempts { get; set; } = 3;
        public string BaseKey { get; set; }
        public string Security { get; set; } = "01 00 01";
        public string Version { get; set; } = "01";

        /// <summary>A UUID written in full, or as the 16 bits of a Bluetooth SIG one ("180a").</summary>
        internal static Guid ParseUuid(string uuid) =>
            uuid.Length == 4 ? Guid.Parse($"0000{uuid}-0000-1000-8000-00805f9b34fb") : Guid.Parse(uuid);

        internal static byte[] ParseHex(string hex) => Convert.FromHexString((hex ?? "").Replace(" ", ""));

        /// <summary>The advertisement record: flags, complete name, 16-bit and 128-bit service lists, manufacturer data, service data.</summary>
        internal byte[] AdvertisementRecord()
        {
            var record = new List<byte>();
            void Field(byte type, IEnumerable<byte> data)
            {
                var bytes = data.ToArray();
                record.Add((byte)(bytes.Length + 1));
                record.Add(type);
                record.AddRange(bytes);
            }

            byte[] Short(string uuid) => BitConverter.GetBytes(ushort.Parse(uuid, System.Globalization.NumberStyles.HexNumber));

            Field(0x01, new[] { (byte)Advertisement.Flags });
            Field(0x09, Encoding.UTF8.GetBytes(Name));
            if (Advertisement.ServiceUuids.Any(u => u.Length == 4))
            {
                Field(0x03, Advertisement.ServiceUuids.Where(u => u.Length == 4).SelectMany(Short));
            }
            if (Advertisement.ServiceUuids.Any(u => u.Length != 4))
            {
                Field(0x07, Advertisement.ServiceUuids.Where(u => u.Length != 4).SelectMany(u => ParseHex(u.Replace("-", "")).Reverse()));
            }
            if (Advertisement.ManufacturerData != null)
            {
                Field(0xFF, ParseHex(Advertisement.ManufacturerData));
            }
            foreach (var serviceData in Advertisement.ServiceData)
            {
                Field(0x16, Short(serviceData.Key).Concat(ParseHex(serviceData.Value)));
            }
            return record.ToArray();
        }
    }

    public class AdvertisementDescription
    {
        public int Flags { get; set; } = 0x06;
        public List<string> ServiceUuids { get; set; } = new List<string>();
        public string ManufacturerData { get; set; }
        public Dictionary<string, string> ServiceData { get; set; } = new Dictionary<string, string>();
    }

    public class ServiceDescription
    {
        public string Uuid { get; set; }
        public List<CharacteristicDescription> Characteristics { get; set; } = new List<CharacteristicDescription>();
    }

    public class CharacteristicDescription
    {
        public string Uuid { get; set; }
        public GattProperty Properties { get; set; }

        /// <summary>The initial value in hex, or as UTF-8 text.</summary>
        public string Value { get; set; }
        public string Text { get; set; }
    }
}
