using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BLE;
using Xunit;

namespace SmartApp.Tests.BLE
{
    public class DroidBLETests
    {
        private const string BatteryLevel = "00002a19-0000-1000-8000-00805f9b34fb";
        private const string ManufacturerName = "00002a29-0000-1000-8000-00805f9b34fb";
        private const string Fitting = "e3a1c0de-0001-4000-8000-00000000b451";

        /// <summary>
        /// Caps each wait at 5 seconds, so a missing event fails the test instead of hanging it.
        /// </summary>
        private static async Task<T> Within<T>(TaskCompletionSource<T> source) =>
            await source.Task.WaitAsync(TimeSpan.FromSeconds(5));

        [Fact]
        public async Task AScanFindsTheInstrumentWithItsAdvertisement()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:03:01");
            var found = new TaskCompletionSource<(IBLEDevice Device, BLEAdvertisementPackage Advertisement, int Rssi)>();

            // TrySetResult because more advertisements can arrive before StopScanning; only the
            // first is kept.
            ble.Manager.StartScanning((device, advertisement, rssi) => found.TrySetResult((device, advertisement, rssi)), null);
            var (device, advertisement, rssi) = await Within(found);
            ble.Manager.StopScanning();

            Assert.Equal(DroidBLE.Uuid(ble.Instrument), device.UUID);
            Assert.Equal("Basic HI", device.Name);
            // -58 is the signal strength that the simulated instrument reports.
            Assert.Equal(-58, rssi);
            Assert.Equal("Basic HI", advertisement.CompleteLocalName);
            Assert.Equal("C4.5", advertisement.HardwarePlatform);
            Assert.Equal(0x010203, advertisement.ShortDeviceId);
            Assert.True(advertisement.AdvertisementFlags.IsBondable);
            Assert.False(ble.Manager.IsScanning);
        }

        [Fact]
        public async Task ConnectingDiscoversTheServicesAndCharacteristics()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:03:02");
            var device = ble.Manager.CreateDevice(DroidBLE.Uuid(ble.Instrument));

            Assert.Equal(BLEDeviceState.Connected, await device.Connect(5000));
            var services = await device.DiscoverServices(new List<Guid> { BLEConstants.GNService, BLEConstants.DeviceInformation });

            // Only the requested services are returned, in the order they were requested.
            Assert.Equal(new[] { BLEConstants.GNService, BLEConstants.DeviceInformation }, services.Select(s => s.UUID));
            // The device still holds all 3 services it discovered, not only the filtered ones.
            Assert.Equal(3, device.Services.Count);
            var battery = DroidBLE.Characteristic(device, BatteryLevel);
            Assert.Equal(BLEProperty.Read | BLEProperty.Notify, battery.Properties);
            Assert.Equal(new[] { BLEConstants.CCDescriptor }, battery.Descriptors.Select(d => d.UUID));
            Assert.Equal(BLEProperty.Read | BLEProperty.Write | BLEProperty.WriteWithoutResponse, DroidBLE.Characteristic(device, Fitting).Properties);
        }

        [Fact]
        public async Task ReadsWritesAndNotificationsReachTheInstrument()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:03:03");
            var device = await ble.Connected();

            var name = DroidBLE.Characteristic(device, ManufacturerName);
            Assert.Equal(BLEStatusCode.OK, await name.Read());
            Assert.Equal("CyveZo", Encoding.UTF8.GetString(name.Data));

            Assert.Equal(BLEStatusCode.OK, await DroidBLE.Characteristic(device, Fitting).Write(new byte[] { 7, 8 }, true));
            // Checked on the simulated instrument itself, not by reading it back through BLE.
            Assert.Equal(new byte[] { 7, 8 }, ble.Instrument.Characteristic(Guid.Parse(Fitting)).Value);

            var battery = DroidBLE.Characteristic(device, BatteryLevel);
            var changed = new TaskCompletionSource<byte[]>();
            battery.OnCharacteristicChanged += c => changed.TrySetResult(c.Data);
            // Gives the subscription time to take effect before the value changes, so the
            // notification is not missed.
            await Task.Delay(200);
            ble.Instrument.Characteristic(Guid.Parse(BatteryLevel)).Change(new byte[] { 41 });

            Assert.Equal(new byte[] { 41 }, await Within(changed));
        }

        [Fact]
        public async Task MtuRssiAndBondAreAnsweredByTheInstrument()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:03:04");
            var device = await ble.Connected();
            var rssi = new TaskCompletionSource<float>();
            var bondReports = new List<BLEBondState>();
            device.OnDeviceBondStateChanged += d => bondReports.Add(d.BondedState);

            // A request of 185 is granted as asked; 517 is capped at 247.
            Assert.Equal(185u, await device.RequestMTU(185));
            Assert.Equal(247u, await device.RequestMTU(517));
            device.OnRSSIReceived += (d, value) => rssi.TrySetResult(value);
            // Subscribed after connecting; the first report is awaited.
            Assert.Equal(-58f, await Within(rssi));
            Assert.Equal(BLEBondState.Bonded, await device.CreateBond().WaitAsync(TimeSpan.FromSeconds(5)));

            Assert.True(ble.Instrument.Bonded);
            // A bond passes through Pending before it reaches Bonded.
            Assert.Equal(new[] { BLEBondState.Pending, BLEBondState.Bonded }, bondReports);
        }

        [Fact]
        public async Task DisconnectReachesDisconnected()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:03:05");
            var device = await ble.Connected();
            var reports = new List<BLEDeviceState>();
            device.OnDeviceStateChanged += d => reports.Add(d.State);

            // After disconnecting, the services are cleared and exactly one Disconnected report
            // arrives.
            Assert.Equal(BLEDeviceState.Disconnected, await device.Disconnect());

            Assert.Empty(device.Services);
            Assert.Equal(new[] { BLEDeviceState.Disconnected }, reports);
        }

        [Fact]
        public async Task AnInstrumentThatWentAwayFailsItsReadAndTheQueueServesTheNext()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:03:06");
            // Loaded here rather than through DroidBLE, so it has to go away in the finally block.
            var other = Simulation.SimulatedInstrument.Load("BasicInstrument", "7C:A1:5D:00:03:07");
            other.Appear();
            try
            {
                var device = await ble.Connected();
                var otherDevice = await ble.Connected(other);
                var name = DroidBLE.Characteristic(device, ManufacturerName);

                // Removed after its characteristic was found, so the read runs against a device
                // that has left.
                ble.Instrument.GoAway();

                // The failed read must not block the queue, so the second device can still read.
                await Assert.ThrowsAsync<BLEDeviceDisconnectedException>(() => name.Read());
                var otherName = DroidBLE.Characteristic(otherDevice, ManufacturerName);
                Assert.Equal(BLEStatusCode.OK, await otherName.Read());
                Assert.Equal("CyveZo", Encoding.UTF8.GetString(otherName.Data));
            }
            finally
            {
                other.GoAway();
            }
        }
    }
}
