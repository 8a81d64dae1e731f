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
        private readonly List<SimulatedService> services = new List<SimulatedService>();
        private readonly byte[] advertisementRecord;
        private readonly Dictionary<BluetoothGatt, HashSet<SimulatedCharacteristic>> _links = new Dictionary<BluetoothGatt, HashSet<SimulatedCharacteristic>>();

        public SimulatedInstrument(InstrumentDescription description, string address = null)
        {
            Name = description.Name;
            Address = (address ?? description.Address).ToUpperInvariant();
            Rssi = description.Rssi;
            MaxMtu = description.MaxMtu;
            AdvertiseFlags = description.Advertisement.Flags;
            advertisementRecord = description.AdvertisementRecord();
            services.AddRange(description.Services.Select(s => new SimulatedService(this, s)));
        }

        /// <summary>
        /// An instrument described in Simulation/Instruments/<paramref name="name"/>.json; one that names the GATT description
        /// of a hearing instrument platform is a <see cref="SimulatedHearingInstrument"/>.
        /// </summary>
        public static SimulatedInstrument Load(string name, string address = null)
        {
            var description = Describe<InstrumentDescription>($"Simulation.Instruments.{name}.json");
            return description.Platform == null ? new SimulatedInstrument(description, address) : new SimulatedHearingInstrument(description, address);
        }

        internal static T Describe<T>(string resource)
        {
            using var stream = typeof(SimulatedInstrument).Assembly.GetManifestResourceStream(resource)
                ?? throw new FileNotFoundException($"No simulation data {resource}");
            return JsonSerializer.Deserialize<T>(stream,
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
        public IReadOnlyList<SimulatedService> Services => services;
        internal int AdvertiseFlags { get; }
        internal virtual byte[] AdvertisementRecord => advertisementRecord;

        public SimulatedCharacteristic Characteristic(Guid uuid) => Services.SelectMany(s => s.Characteristics).First(c => c.Uuid == uuid);

        protected void AddService(Guid uuid, IEnumerable<SimulatedCharacteristic> characteristics)
        {
            services.Add(new SimulatedService(uuid, characteristics.ToList()));
        }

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

        protected internal virtual void Disconnected(BluetoothGatt gatt)
        {
            lock (_links)
            {
                _links.Remove(gatt);
            }
        }

        protected internal virtual GattStatus Read(SimulatedCharacteristic characteristic, out byte[] value)
        {
            value = (byte[])characteristic.Value.Clone();
            return characteristic.Properties.HasFlag(GattProperty.Read) ? GattStatus.Success : GattStatus.ReadNotPermitted;
        }

        protected internal virtual GattStatus Write(SimulatedCharacteristic characteristic, byte[] value)
        {
            if ((characteristic.Properties & (GattProperty.Write | GattProperty.WriteNoResponse)) == 0)
            {
                return GattStatus.WriteNotPermitted;
            }
            characteristic.Value = (byte[])value.Clone();
            return GattStatus.Success;
        }

        /// <summary>Called when a write was stored, before it is answered: what the instrument does with what it was sent.</summary>
        protected internal virtual void Written(SimulatedCharacteristic characteristic, byte[] value)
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

        protected internal virtual bool AcceptBond()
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

        internal SimulatedService(Guid uuid, IReadOnlyList<SimulatedCharacteristic> characteristics)
        {
            Uuid = uuid;
            Characteristics = characteristics;
        }

        public Guid Uuid { get; }
        public IReadOnlyList<SimulatedCharacteristic> Characteristics { get; }
    }

    public class SimulatedCharacteristic
    {
        private readonly SimulatedInstrument _instrument;

        internal SimulatedCharacteristic(SimulatedInstrument instrument, CharacteristicDescription description)
            : this(instrument, InstrumentDescription.ParseUuid(description.Uuid), description.Properties,
                description.Text != null ? Encoding.UTF8.GetBytes(description.Text) : InstrumentDescription.ParseHex(description.Value))
        {
        }

        internal SimulatedCharacteristic(SimulatedInstrument instrument, Guid uuid, GattProperty properties, byte[] value)
        {
            _instrument = instrument;
            Uuid = uuid;
            Properties = properties;
            Value = value;
            Descriptors = SimulatedInstrument.DescriptorsOf(Properties).ToList();
        }

        public Guid Uuid { get; }
        public GattProperty Properties { get; }
        public IReadOnlyList<Guid> Descriptors { get; }

        /// <summary>On a hearing instrument: the property class it holds, its handle (0 when it is a characteristic of its
        /// own), and whether it needs the trusted bond.</summary>
        public string RefName { get; internal set; }
        public int Handle { get; internal set; }
        public bool TrustedBondRequired { get; internal set; }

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
