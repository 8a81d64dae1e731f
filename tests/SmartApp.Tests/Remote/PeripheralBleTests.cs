using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BLE.XPlatform.RemoteCommunication;
using Common;
using CyveZo.App.Tracing;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService;
using CyveZo.XPlatform.RemoteCommunication.Peripheral;
using Remote.Example;
using SmartApp.Tests.BLE;
using Xunit;

namespace SmartApp.Tests.Remote
{
    /// <summary>
    /// A Central drives the phone's BLE (the Android manager with a simulated instrument) through the peripheral.
    /// </summary>
    public class PeripheralBleTests
    {
        private static readonly Uuid DeviceInformation = Ble16("180a");
        private static readonly Uuid ManufacturerName = Ble16("2a29");
        private static readonly Uuid BatteryService = Ble16("180f");
        private static readonly Uuid BatteryLevel = Ble16("2a19");
        private static readonly Uuid FittingService = Ble16("fefe");
        private static readonly Uuid Fitting = new Uuid(Guid.Parse("e3a1c0de-0001-4000-8000-00000000b451"));

        private static Uuid Ble16(string id) => new Uuid(Guid.Parse($"0000{id}-0000-1000-8000-00805f9b34fb"));

        [Fact]
        public async Task CentralScansConnectsReadsWritesAndGetsNotifications()
        {
            Singleton.Set<ITracer>(new LazySingletonFactory(() => NoopTracerFactory.Create()));
            using var ble = new DroidBLE("7C:A1:5D:00:04:01");
            var (peripheralEnd, centralEnd) = InMemoryChannel.CreatePair();
            var central = new Central(centralEnd);
            using var peripheral = new RemoteCommunicationPeripheral(peripheralEnd, new XBLEManager(ble.Manager, new InlineInvoker()), new NullLoggerFactory());
            var deviceId = DroidBLE.Uuid(ble.Instrument);

            var scan = await central.RequestAsync(new StartScanCommand { Parameters = { Timeout = TimeSpan.FromSeconds(30) } });
            Assert.Equal(ResponseErrors.NoError, scan.Error);
            await central.WaitForEventAsync<DeviceUpdateEvent>(e => e.Added && e.DeviceId == deviceId);

            Assert.IsType<ConnectResponse>(await central.RequestAsync(new ConnectCommand { DeviceId = deviceId }));
            var state = (GetStateResponse)await central.RequestAsync(new GetStateCommand { DeviceId = deviceId });
            Assert.Equal(DeviceState.Connected, state.State);
            var services = (DiscoverServicesResponse)await central.RequestAsync(new DiscoverServicesCommand { DeviceId = deviceId });
            Assert.Equal(new[] { DeviceInformation, BatteryService, FittingService }, services.Services);
            foreach (var service in services.Services)
                await central.RequestAsync(new DiscoverCharacteristicsCommand { DeviceId = deviceId, ServiceId = service });

            var read = (ReadCharacteristicResponse)await central.RequestAsync(
                new ReadCharacteristicCommand { DeviceId = deviceId, ServiceId = DeviceInformation, CharacteristicId = ManufacturerName });
            Assert.Equal("CyveZo", Encoding.UTF8.GetString(read.Value));

            var write = await central.RequestAsync(new WriteCharacteristicCommand
            {
                DeviceId = deviceId, ServiceId = FittingService, CharacteristicId = Fitting,
                Parameters = { Value = new byte[] { 7, 8 } }
            });
            Assert.Equal(ResponseErrors.NoError, write.Error);
            Assert.Equal(new byte[] { 7, 8 }, ble.Instrument.Characteristic(Fitting.Value).Value);

            var notify = await central.RequestAsync(new SetNotificationsStatusCommand
            {
                DeviceId = deviceId, ServiceId = BatteryService, CharacteristicId = BatteryLevel, Parameters = { Enable = true }
            });
            Assert.Equal(ResponseErrors.NoError, notify.Error);
            ble.Instrument.Characteristic(BatteryLevel.Value).Change(new byte[] { 41 });
            var notification = await central.WaitForEventAsync<NotificationReceivedEvent>();
            Assert.Equal((deviceId, BatteryLevel), (notification.DeviceId, notification.CharacteristicId));
            Assert.Equal(new byte[] { 41 }, notification.Data);

            var missing = await central.RequestAsync(
                new ReadCharacteristicCommand { DeviceId = deviceId, ServiceId = DeviceInformation, CharacteristicId = new Uuid(Guid.NewGuid()) });
            Assert.NotEqual(ResponseErrors.NoError, missing.Error);

            await central.RequestAsync(new DisconnectCommand { DeviceId = deviceId });
            var disconnected = await central.RequestAsync(new DiscoverServicesCommand { DeviceId = deviceId });
            Assert.Equal(ResponseErrors.InternalServerError, disconnected.Error);
        }
    }
}
