// The DFU mode of a simulated hearing instrument (a device, behind the Android Bluetooth stand-in): what the instrument
// restarts into when the app starts DFU. It advertises the DFU service at an address of its own, with the instrument's
// serial number, and takes a firmware package on its DFU command characteristic, answering each command on the notify
// one with [operation | 80, status]: 01 certificate (SHA-256 of the image, then the firmware revision it brings),
// 02 chunk [offset (LE32), data], 03 complete (the image is checked against the certificate), 04 reboot into the new
// firmware.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.Bluetooth;

namespace Simulation
{
    public class SimulatedDfuTarget : SimulatedInstrument
    {
        private const string DfuService = "213885C7-488A-412C-BA95-E36436B88C42";
        private static readonly Guid DfuCommand = Guid.Parse("B69669B0-EFFB-4568-9862-7D82F3391170");
        private static readonly Guid DfuNotify = Guid.Parse("1BCD1F06-1E72-4DAD-8EDB-8BFAEB4FE812");
        private const byte HashNotOk = 0x1A;
        private const byte IllegalAddress = 0x1B;

        private readonly SimulatedHearingInstrument _instrument;
        private readonly List<byte> _image = new List<byte>();
        private byte[] _certificate = new byte[0];
        private int _chunks;
        private bool _verified;

        internal SimulatedDfuTarget(SimulatedHearingInstrument instrument, string firmwareRevision, ulong serialNumber)
            : base(Describe(instrument, firmwareRevision, serialNumber))
        {
            _instrument = instrument;
        }

        private static InstrumentDescription Describe(SimulatedHearingInstrument instrument, string firmwareRevision, ulong serialNumber) => new InstrumentDescription
        {
            Name = instrument.Name + " DFU",
            Address = instrument.Address.Substring(0, 15) + (Convert.ToByte(instrument.Address.Substring(15), 16) ^ 0x80).ToString("X2"),
            Rssi = instrument.Rssi,
            MaxMtu = instrument.MaxMtu,
            Advertisement = new AdvertisementDescription
            {
                ServiceUuids = { DfuService },
                ManufacturerData = "890045" + Convert.ToHexString(BitConverter.GetBytes(serialNumber), 0, 5)
            },
            Services =
            {
                new ServiceDescription
                {
                    Uuid = DfuService,
                    Characteristics =
                    {
                        new CharacteristicDescription { Uuid = DfuCommand.ToString(), Properties = GattProperty.Write | GattProperty.WriteNoResponse },
                        new CharacteristicDescription { Uuid = DfuNotify.ToString(), Properties = GattProperty.Notify }
                    }
                },
                new ServiceDescription
                {
                    Uuid = "180a",
                    Characteristics = { new CharacteristicDescription { Uuid = "2a26", Properties = GattProperty.Read, Text = firmwareRevision } }
                }
            }
        };

        protected internal override void Written(SimulatedCharacteristic characteristic, byte[] value)
        {
            if (characteristic.Uuid != DfuCommand || value.Length == 0)
            {
                return;
            }
            byte status = 0;
            switch (value[0])
            {
                case 0x01:
                    _certificate = value.Skip(1).ToArray();
                    _image.Clear();
                    _verified = false;
                    break;
                case 0x02:
                    if (value.Length < 5 || BitConverter.ToInt32(value, 1) != _image.Count)
                    {
                        status = IllegalAddress;
                        break;
                    }
                    if (++_chunks == _instrument.DropAfterChunks)
                    {
                        // The link breaks before the chunk is answered; the instrument is found again, still in DFU mode.
                        _instrument.DropAfterChunks = null;
                        GoAway();
                        Task.Delay(500).ContinueWith(_ => Appear());
                        return;
                    }
                    _image.AddRange(value.Skip(5));
                    break;
                case 0x03:
                    _verified = SHA256.HashData(_image.ToArray()).SequenceEqual(_certificate.Take(32));
                    status = _verified ? (byte)0 : HashNotOk;
                    break;
                case 0x04:
                    Task.Delay(200).ContinueWith(_ =>
                    {
                        GoAway();
                        _instrument.LeaveDfuMode(_verified ? Encoding.UTF8.GetString(_certificate.Skip(32).ToArray()) : null);
                    });
                    break;
                default:
                    status = 0x06;
                    break;
            }
            Characteristic(DfuNotify).Change(new[] { (byte)(value[0] | 0x80), status });
        }
    }
}
