using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using BLE;
using BLE.Droid;
using Simulation;

namespace SmartApp.Tests.BLE
{
    /// <summary>The Android BLE manager as the app creates it, and simulated instruments in its range.</summary>
    public sealed class DroidBLE : IDisposable
    {
        public readonly IBLEManager Manager;
        public readonly SimulatedInstrument Instrument;

        public DroidBLE(string address, string instrument = "BasicInstrument")
        {
            // Blocks on the factory, as construction is synchronous.
            Manager = (IBLEManager)new BLEDroidManagerFactory(new Context()).CreateInstance().Result;
            Manager.Initialize();
            Instrument = SimulatedInstrument.Load(instrument, address);
            // The instrument appears only after the manager is initialised.
            Instrument.Appear();
        }

        /// <summary>
        /// Converts the Android address to the Guid that the manager uses, so lookups by UUID
        /// match.
        /// </summary>
        public static Guid Uuid(SimulatedInstrument instrument) =>
            BLEDroidDeviceAddressConverter.DeviceToUuid(BluetoothAdapter.DefaultAdapter.GetRemoteDevice(instrument.Address));

        public async Task<IBLEDevice> Connected(SimulatedInstrument instrument = null)
        {
            var device = Manager.CreateDevice(Uuid(instrument ?? Instrument));
            await device.Connect(5000);
            await device.DiscoverServices();
            return device;
        }

        /// <summary>
        /// Throws if no characteristic, or more than one, has this UUID across all discovered
        /// services.
        /// </summary>
        public static IBLECharacteristics Characteristic(IBLEDevice device, string uuid) =>
            device.Services.SelectMany(s => s.Characteristics).Single(c => c.UUID == Guid.Parse(uuid));

        /// <summary>
        /// Makes the instrument go away, so it is no longer in range for later tests.
        /// </summary>
        public void Dispose() => Instrument.GoAway();
    }
}
