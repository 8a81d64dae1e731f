// A simulated GN hearing instrument (a device, behind the Android Bluetooth stand-in). It serves the GATT layout of its
// platform's description, the same data the hearing-instrument layer reads (007 GATT/Descriptions): on a characteristics
// based platform (P5) every property is its own characteristic; on a handle based one (P6) the properties sit behind
// handles, reached through the command and notify characteristics, and those that need the trusted bond travel encrypted
// once the app has bonded (by boot, by passcode, or again with the shared key it was given). Its advertisement carries
// the side and the network ids (its own, its partner's) it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Bluetooth;

namespace Simulation
{
    public class SimulatedHearingInstrument : SimulatedInstrument
    {
        private static readonly Guid GNService = InstrumentDescription.ParseUuid("fefe");
        private static readonly Guid GNCommand = Guid.Parse("1959A468-3234-4C18-9E78-8DAF8D9DBF61");
        private static readonly Guid GNNotify = Guid.Parse("8B51A2CA-5BED-418B-B54B-22FE666AADD2");
        private static readonly Guid GNVersion = Guid.Parse("97C1C193-EA53-4312-9BD9-E52207D5E03D");
        private static readonly Guid GNSecurityCap = Guid.Parse("12257119-DDCB-4A12-9A08-1CD4DF7921BB");
        private static readonly Guid GNTrustedAppChallenge = Guid.Parse("ADD69BFC-EDC7-40A4-BA5E-5F0107C3B3AC");
        private static readonly Guid GNPublicKey = Guid.Parse("98E3949E-D4DD-421C-87B2-5A5DDC1AC26F");
        private static readonly Guid GNPasscodeAttemptsLeft = Guid.Parse("6D27FE99-0BFC-4C5E-9A3F-A4A271BB3D2A");
        private static readonly Guid FitProtocolConfig = Guid.Parse("E09369EC-150B-40B0-ABD5-841CA383D7FA");
        private const string ProgramNameSelector = "CyveZo.App.HI.GN.GNProgramNameSelector";
        private const string ProgramName = "CyveZo.App.HI.GN.GNProgramName";
        private const string LeftRight = "CyveZo.App.HI.GN.GNLeftRight";
        private const byte ManufacturerData = 0xFF;
        private const int BrandReceiverConfiguration = 8;
        private const int OwnNetworkId = 19;
        private const int OtherNetworkId = 23;
        private const string OwnNetworkIdValue = "CyveZo.App.HI.GN.GNOwnID";
        private const string OtherNetworkIdValue = "CyveZo.App.HI.GN.GNOtherID";
        private const string StartDfu = "CyveZo.App.HI.GN.GNStartDFU";
        private const string FirmwareRevision = "CyveZo.App.HI.DevInfo.DevInfoFWRevision";
        private const string SerialNumber = "CyveZo.App.HI.DevInfo.DevInfoSerialNumber";

        private readonly InstrumentDescription _description;
        private readonly List<SimulatedCharacteristic> _attributes = new List<SimulatedCharacteristic>();
        private readonly HashSet<SimulatedCharacteristic> _notifying = new HashSet<SimulatedCharacteristic>();
        private readonly List<byte[]> _commands = new List<byte[]>();
        private readonly InstrumentSecurity _security;
        private int _passcodeAttempts;
        private int _startDfuStep;
        private SimulatedDfuTarget _dfu;

        public SimulatedHearingInstrument(InstrumentDescription description, string address = null) : base(description, address)
        {
            _description = description;
            _passcodeAttempts = description.PasscodeAttempts;
            _security = new InstrumentSecurity(InstrumentDescription.ParseHex(description.BaseKey ?? new string('0', 64)),
                InstrumentDescription.ParseHex(description.Security));
            var gatt = Describe<GattDescription>($"Simulation.Descriptions.{description.Platform}.json");
            HandleBased = gatt.Services.SelectMany(s => s.Characteristics).Any(c => c.Handle != 0);

            foreach (var service in gatt.Services)
            {
                var exposed = new List<SimulatedCharacteristic>();
                foreach (var entry in service.Characteristics)
                {
                    var properties = (entry.Readable ? GattProperty.Read : 0) | (entry.Writable ? GattProperty.Write | GattProperty.WriteNoResponse : 0)
                        | (entry.Notifying ? GattProperty.Notify : 0);
                    var value = description.Texts.TryGetValue(entry.RefName, out var text) ? Encoding.UTF8.GetBytes(text)
                        : description.Values.TryGetValue(entry.RefName, out var hex) ? InstrumentDescription.ParseHex(hex) : new byte[entry.Size];
                    var attribute = new SimulatedCharacteristic(this, Guid.Parse(entry.UUID), properties, value)
                    {
                        RefName = entry.RefName, Handle = entry.Handle, TrustedBondRequired = entry.TrustedBondRequired
                    };
                    _attributes.Add(attribute);
                    if (entry.Handle == 0)
                    {
                        exposed.Add(attribute);
                    }
                }
                if (HandleBased && Guid.Parse(service.UUID) == GNService)
                {
                    exposed.Add(new SimulatedCharacteristic(this, GNVersion, GattProperty.Read, InstrumentDescription.ParseHex(description.Version)));
                    exposed.Add(new SimulatedCharacteristic(this, GNSecurityCap, GattProperty.Read, InstrumentDescription.ParseHex(description.Security)));
                    exposed.Add(new SimulatedCharacteristic(this, GNTrustedAppChallenge, GattProperty.Read | GattProperty.Write | GattProperty.Notify, new byte[0]));
                    exposed.Add(new SimulatedCharacteristic(this, GNPublicKey, GattProperty.Read, _security.PublicKey));
                    exposed.Add(new SimulatedCharacteristic(this, GNPasscodeAttemptsLeft, GattProperty.Read, new byte[1]));
                    exposed.Add(new SimulatedCharacteristic(this, FitProtocolConfig, GattProperty.Read, new byte[1]));
                }
                AddService(Guid.Parse(service.UUID), exposed);
            }
            AcceptsBoot = true;
        }

        public bool HandleBased { get; }

        /// <summary>Freshly booted, the instrument bonds with an app that asks it to by boot.</summary>
        public bool AcceptsBoot { get; set; }

        /// <summary>In DFU mode, the instrument drops the link when it is sent this chunk of a firmware image, once.</summary>
        public int? DropAfterChunks { get; set; }

        /// <summary>Every command the app wrote to the command interface, as the instrument received it.</summary>
        public IReadOnlyList<byte[]> Commands
        {
            get
            {
                lock (_commands)
                {
                    return _commands.ToList();
                }
            }
        }

        /// <summary>
        /// A GN instrument advertises the side it holds (bit 0 of the brand/receiver byte of its manufacturer data: 1 is left)
        /// and its own and its partner's network ids (little-endian, the reverse of the GNOwnID and GNOtherID values).
        /// </summary>
        internal override byte[] AdvertisementRecord
        {
            get
            {
                var record = base.AdvertisementRecord.ToArray();
                for (var at = 0; at < record.Length && _attributes.Any(a => a.RefName == LeftRight); at += record[at] + 1)
                {
                    if (record[at + 1] == ManufacturerData && record[at] > BrandReceiverConfiguration + 1)
                    {
                        var side = at + 2 + BrandReceiverConfiguration;
                        record[side] = (byte)((record[side] & ~1) | (Value(LeftRight)[0] == 0 ? 1 : 0));
                    }
                    if (record[at + 1] == ManufacturerData && record[at] > OtherNetworkId + 4)
                    {
                        Value(OwnNetworkIdValue).Reverse().ToArray().CopyTo(record, at + 2 + OwnNetworkId);
                        Value(OtherNetworkIdValue).Reverse().ToArray().CopyTo(record, at + 2 + OtherNetworkId);
                    }
                }
                return record;
            }
        }

        /// <summary>What the instrument holds for a property class.</summary>
        public byte[] Value(string refName) => Attribute(refName).Value;

        /// <summary>The instrument changes a property (a button press, the battery) and notifies it.</summary>
        public void Change(string refName, byte[] value)
        {
            var attribute = Attribute(refName);
            if (attribute.Handle == 0)
            {
                attribute.Change(value);
                return;
            }
            attribute.Value = (byte[])value.Clone();
            NotifyHandle(attribute);
        }

        /// <summary>The instrument is switched off and on: it is gone for a moment and comes back ready to bond by boot.</summary>
        public void Reboot()
        {
            GoAway();
            _security.Reset();
            AcceptsBoot = true;
            Appear();
        }

        /// <summary>Started DFU (00, 01, then 01 again): the instrument restarts as its DFU target.</summary>
        private void EnterDfuMode()
        {
            GoAway();
            _dfu = new SimulatedDfuTarget(this, Encoding.UTF8.GetString(Value(FirmwareRevision)), ulong.Parse(Encoding.UTF8.GetString(Value(SerialNumber))));
            _dfu.Appear();
        }

        /// <summary>Back from DFU mode, with the firmware revision the update brought (null: the one it had).</summary>
        internal void LeaveDfuMode(string firmwareRevision)
        {
            _dfu = null;
            if (firmwareRevision != null)
            {
                Attribute(FirmwareRevision).Value = Encoding.UTF8.GetBytes(firmwareRevision);
            }
            Reboot();
        }

        private SimulatedCharacteristic Attribute(string refName) => _attributes.First(a => a.RefName == refName);

        protected internal override GattStatus Read(SimulatedCharacteristic characteristic, out byte[] value)
        {
            if (characteristic.Uuid == GNTrustedAppChallenge)
            {
                value = _security.NewChallenge();
                return GattStatus.Success;
            }
            if (characteristic.Uuid == GNPasscodeAttemptsLeft)
            {
                value = new[] { (byte)_passcodeAttempts };
                return GattStatus.Success;
            }
            return base.Read(characteristic, out value);
        }

        protected internal override void Written(SimulatedCharacteristic characteristic, byte[] value)
        {
            if (characteristic.Uuid == GNCommand)
            {
                lock (_commands)
                {
                    _commands.Add(value);
                }
                Command(value);
            }
            else if (characteristic.Uuid == GNTrustedAppChallenge)
            {
                characteristic.Change(Authenticate(value));
            }
            else
            {
                Changed(characteristic);
            }
        }

        /// <summary>What a written property does: a program name selector picks the name the instrument answers; some echo.</summary>
        private void Changed(SimulatedCharacteristic attribute)
        {
            if (attribute.RefName == ProgramNameSelector && attribute.Value.Length > 0 && attribute.Value[0] < _description.ProgramNames.Count)
            {
                Attribute(ProgramName).Value = Encoding.UTF8.GetBytes(_description.ProgramNames[attribute.Value[0]]);
            }
            if (attribute.RefName == StartDfu && attribute.Value.Length > 0)
            {
                _startDfuStep = attribute.Value[0] == 0 ? 1 : _startDfuStep + 1;
                if (_startDfuStep == 3)
                {
                    System.Threading.Tasks.Task.Delay(200).ContinueWith(_ => EnterDfuMode());
                }
            }
            if (_description.Echo.Contains(attribute.RefName))
            {
                if (attribute.Handle == 0)
                {
                    attribute.Change(attribute.Value);
                }
                else
                {
                    NotifyHandle(attribute);
                }
            }
        }

        private byte[] Authenticate(byte[] auth)
        {
            var connectType = auth[4];
            byte result;
            if (connectType == 0 && !AcceptsBoot)
            {
                result = 0x15;
            }
            else if (connectType == 1 && _passcodeAttempts == 0)
            {
                result = 0x1C;
            }
            else
            {
                result = _security.Authenticate(auth, connectType == 1 ? _description.Passcode : null);
                if (result == 0x13 && connectType == 1)
                {
                    _passcodeAttempts--;
                    result = 0x12;
                }
                if (result == 0 && connectType == 0)
                {
                    AcceptsBoot = false;
                }
            }
            return new[] { result, _security.SharedIndex };
        }

        /// <summary>The handle protocol: [operation, handle, payload] answered with [operation | 80, handle, status, payload].</summary>
        private void Command(byte[] command)
        {
            if (command.Length < 3)
            {
                return;
            }
            var operation = command[0];
            var handle = command[1] | (command[2] << 8);
            var payload = command.Skip(3).ToArray();
            var attribute = _attributes.FirstOrDefault(a => a.Handle == handle && handle != 0);
            byte status = 0;
            var answer = new byte[0];

            if (attribute == null)
            {
                status = 0x01;
            }
            else if (attribute.TrustedBondRequired && !_security.Trusted)
            {
                status = 0x81;
            }
            else if (operation == 0)
            {
                status = attribute.Properties.HasFlag(GattProperty.Read) ? (byte)0 : (byte)0x02;
                answer = status == 0 ? Protect(attribute, attribute.Value) : answer;
            }
            else if (operation == 1)
            {
                status = attribute.Properties.HasFlag(GattProperty.Write) ? (byte)0 : (byte)0x03;
                if (status == 0)
                {
                    attribute.Value = attribute.TrustedBondRequired ? _security.Decrypt(payload) : payload;
                }
            }
            else if (operation == 2)
            {
                lock (_notifying)
                {
                    if (payload.Length > 0 && payload[0] != 0)
                    {
                        _notifying.Add(attribute);
                    }
                    else
                    {
                        _notifying.Remove(attribute);
                    }
                }
            }
            else
            {
                status = 0x06;
            }

            Characteristic(GNNotify).Change(new[] { (byte)(operation | 0x80), command[1], command[2], status }.Concat(answer).ToArray());
            if (status == 0 && operation == 1)
            {
                Changed(attribute);
            }
        }

        private void NotifyHandle(SimulatedCharacteristic attribute)
        {
            lock (_notifying)
            {
                if (!_notifying.Contains(attribute))
                {
                    return;
                }
            }
            Characteristic(GNNotify).Change(new byte[] { 2, (byte)attribute.Handle, (byte)(attribute.Handle >> 8) }
                .Concat(Protect(attribute, attribute.Value)).ToArray());
        }

        private byte[] Protect(SimulatedCharacteristic attribute, byte[] value) => attribute.TrustedBondRequired ? _security.Encrypt(value) : value;

        protected internal override void Disconnected(BluetoothGatt gatt)
        {
            base.Disconnected(gatt);
            _security.Reset();
            lock (_notifying)
            {
                _notifying.Clear();
            }
        }

        private class GattDescription
        {
            public List<GattService> Services { get; set; }
        }

        private class GattService
        {
            public string UUID { get; set; }
            public List<GattEntry> Characteristics { get; set; }
        }

        private class GattEntry
        {
            public string RefName { get; set; }
            public string UUID { get; set; }
            public int Handle { get; set; }
            public int Size { get; set; }
            public bool Readable { get; set; }
            public bool Writable { get; set; }
            public bool Notifying { get; set; }
            public bool TrustedBondRequired { get; set; }
        }
    }
}
