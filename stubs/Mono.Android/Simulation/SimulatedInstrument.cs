// A simulated hearing instrument (a device, behind the Android Bluetooth stand-in). While in range it advertises,
// accepts GATT connections, answers reads with what it holds, stores what is written, notifies changed values to
// the connections that enabled notifications, reports its RSSI, negotiates its MTU and bonds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Android.Bluetooth;

namespace Simulation
{
    public class SimulatedInstrument
    {
        private static readonly List<SimulatedInstrument> inRange = new List<SimulatedInstrument>();
        private static readonly Guid ClientCharacteristicConfiguration = InstrumentDescription.ParseUuid("2902");
        private readonly Dictionary<BluetoothGatt, HashSet<SimulatedCharacteristic>> _links = new Dictionary<BluetoothGatt, HashSet<SimulatedCharacteristic>>();

        public SimulatedInstrument(InstrumentDescription description, string address = null)
        {
            Name = description.Name;
            Address = (address ?? description.Address).ToUpperInvariant();
            Rssi = description.Rssi;
            MaxMtu = description.MaxMtu;
            AdvertiseFlags = description.Advertisement.Flags;
            AdvertisementRecord = description.AdvertisementRecord();
            Services = description.Services.Select(s => new SimulatedService(this, s)).ToList();
        }

        /// <summary>An instrument described in Simulation/Instruments/<paramref name="name"/>.json.</summary>
        public static SimulatedInstrument Load(string name, string address = null) => new SimulatedInstrument(Describe(name), address);

        public static InstrumentDescription Describe(string name)
        {
            using var stream = typeof(SimulatedInstrument).Assembly.GetManifestResourceStream($"Simulation.Instruments.{name}.json")
                ?? throw new FileNotFoundException($"No simulated instrument {name}");
            return JsonSerializer.Deserialize<InstrumentDescription>(stream,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } });
        }

        public static IReadOnlyList<SimulatedInstrument> InRange
        {
            get
            {
                lock (inRange)
                {
                    return inRange.ToList();
                }
            }
        }

        internal static SimulatedInstrument Find(string address) => InRange.FirstOrDefault(i => i.Address == address.ToUpperInvariant());

        public string Name { get; }
        public string Address { get; }
        public int Rssi { get; set; }
        public int MaxMtu { get; }
        public bool Bonded { get; private set; }
        public IReadOnlyList<SimulatedService> Services { get; }
        internal int AdvertiseFlags { get; }
        internal byte[] AdvertisementRecord { get; }

        public SimulatedCharacteristic Characteristic(Guid uuid) => Services.SelectMany(s => s.Characteristics).First(c => c.Uuid == uuid);

        /// <summary>Comes in range: scans find it and connections waiting for it are made.</summary>
        public void Appear()
        {
            lock (inRange)
            {
                inRange.Add(this);
            }
            BluetoothAdapter.DefaultAdapter.InstrumentAppeared(this);
        }

        /// <summary>Goes out of range: its connections are lost.</summary>
        public void GoAway()
        {
            lock (inRange)
            {
                inRange.Remove(this);
            }
            foreach (var link in Links())
            {
                link.LinkLost(GattStatus.ConnectionTimeout);
            }
        }

        private List<BluetoothGatt> Links()
        {
            lock (_links)
            {
                return _links.Keys.ToList();
            }
        }

        internal void Connected(BluetoothGatt gatt)
        {
            lock (_links)
            {
                _links[gatt] = new HashSet<SimulatedCharacteristic>();
            }
        }

        internal void Disconnected(BluetoothGatt gatt)
        {
            lock (_links)
            {
                _links.Remove(gatt);
            }
        }

        internal virtual GattStatus Read(SimulatedCharacteristic characteristic, out byte[] value)
        {
            value = (byte[])characteristic.Value.Clone();
            return characteristic.Properties.HasFlag(GattProperty.Read) ? GattStatus.Success : GattStatus.ReadNotPermitted;
        }

        internal virtual GattStatus Write(SimulatedCharacteristic characteristic, byte[] value)
        {
            if ((characteristic.Properties & (GattProperty.Write | GattProperty.WriteNoResponse)) == 0)
            {
                return GattStatus.WriteNotPermitted;
            }
            characteristic.Value = (byte[])value.Clone();
            return GattStatus.Success;
        }

        /// <summary>Called after a write was answered: what the instrument does with what it was sent.</summary>
        internal virtual void Written(SimulatedCharacteristic characteristic, byte[] value)
        {
        }

        internal GattStatus WriteDescriptor(BluetoothGatt gatt, SimulatedCharacteristic characteristic, Guid descriptor, byte[] value)
        {
            if (descriptor != ClientCharacteristicConfiguration)
            {
                return GattStatus.WriteNotPermitted;
            }
            lock (_links)
            {
                if (_links.TryGetValue(gatt, out var subscribed))
                {
                    if (value != null && value.Length > 0 && value[0] != 0)
                    {
                        subscribed.Add(characteristic);
                    }
                    else
                    {
                        subscribed.Remove(characteristic);
                    }
                }
            }
            return GattStatus.Success;
        }

        internal virtual bool AcceptBond()
        {
            Bonded = true;
            return true;
        }

        internal void Notify(SimulatedCharacteristic characteristic, byte[] value)
        {
            List<BluetoothGatt> subscribers;
            lock (_links)
            {
                subscribers = _links.Where(l => l.Value.Contains(characteristic)).Select(l => l.Key).ToList();
            }
            foreach (var gatt in subscribers)
            {
                gatt.Notified(characteristic, (byte[])value.Clone());
            }
        }

        internal static IEnumerable<Guid> DescriptorsOf(GattProperty properties) =>
            (properties & (GattProperty.Notify | GattProperty.Indicate)) != 0 ? new[] { ClientCharacteristicConfiguration } : new Guid[0];
    }

    public class SimulatedService
    {
        internal SimulatedService(SimulatedInstrument instrument, ServiceDescription description)
        {
            Uuid = InstrumentDescription.ParseUuid(description.Uuid);
            Characteristics = description.Characteristics.Select(c => new SimulatedCharacteristic(instrument, c)).ToList();
        }

        public Guid Uuid { get; }
        public IReadOnlyList<SimulatedCharacteristic> Characteristics { get; }
    }

    public class SimulatedCharacteristic
    {
        private readonly SimulatedInstrument _instrument;

        internal SimulatedCharacteristic(SimulatedInstrument instrument, CharacteristicDescription description)
        {
            _instrument = instrument;
            Uuid = InstrumentDescription.ParseUuid(description.Uuid);
            Properties = description.Properties;
            Value = description.Text != null ? Encoding.UTF8.GetBytes(description.Text) : InstrumentDescription.ParseHex(description.Value);
            Descriptors = SimulatedInstrument.DescriptorsOf(Properties).ToList();
        }

        public Guid Uuid { get; }
        public GattProperty Properties { get; }
        public IReadOnlyList<Guid> Descriptors { get; }

        /// <summary>What the instrument holds.</summary>
        public byte[] Value { get; internal set; }

        /// <summary>The instrument changes the value and notifies it.</summary>
        public void Change(byte[] value)
        {
            Value = (byte[])value.Clone();
            _instrument.Notify(this, Value);
        }
    }
}
