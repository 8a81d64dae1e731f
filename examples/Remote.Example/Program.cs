using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using BLE;
using BLE.Droid;
using BLE.Remote;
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
using Simulation;

namespace Remote.Example
{
    /// <summary>
    /// Plays the caller on one phone (the Android stand-in with a simulated instrument in range): runs the remote BLE
    /// manager through the proxy, then a remote Central through the remote-communication peripheral, and prints what came back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Standard 16-bit Bluetooth SIG UUIDs expanded onto the SIG base UUID,
        /// 0000xxxx-0000-1000-8000-00805f9b34fb.
        /// </summary>
        private static readonly Guid ManufacturerName = Guid.Parse("00002a29-0000-1000-8000-00805f9b34fb");
        private static readonly Guid BatteryService = Guid.Parse("0000180f-0000-1000-8000-00805f9b34fb");
        private static readonly Guid BatteryLevel = Guid.Parse("00002a19-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// A vendor 128-bit UUID, not on the SIG base, used by the write commands below.
        /// </summary>
        private static readonly Guid Fitting = Guid.Parse("e3a1c0de-0001-4000-8000-00000000b451");

        public static async Task Main()
        {
            Singleton.Set<ITracer>(new LazySingletonFactory(() => NoopTracerFactory.Create()));
            var ble = (IBLEManager)await new BLEDroidManagerFactory(new Context()).CreateInstance();
            ble.Initialize();
            var instrument = SimulatedInstrument.Load("BasicInstrument");
            // The instrument must appear before either run, because both block until a scan
            // reports a device.
            instrument.Appear();

            // Both runs share one manager and instrument, one after the other; the first closes
            // its devices through the proxy before the second scans.
            await RunRemoteBLEPair(ble);
            await RunPeripheral(ble, instrument);
            instrument.GoAway();
        }

        /// <summary>
        /// A remote BLE manager made by the factory on one end of a channel, the proxy over the phone's BLE on the other.
        /// </summary>
        private static async Task RunRemoteBLEPair(IBLEManager ble)
        {
            Console.WriteLine("Remote BLE manager through the BLE proxy:");
            var (client, host) = InMemoryBLEChannel.CreatePair();
            var proxy = new BLEProxy(host, ble);
            var remote = (IBLEManager)await new RemoteManagerFactory(client).CreateInstance();
            remote.Initialize();
            // TrySetResult because the callback fires for every advertisement; only the first one
            // is kept.
            var found = new TaskCompletionSource<(IBLEDevice Device, BLEAdvertisementPackage Advertisement)>();
            remote.StartScanning((device, advertisement, rssi) => found.TrySetResult((device, advertisement)), null);
            // WaitAsync throws TimeoutException if no device is found within 5 seconds, ending the
            // run.
            var (device, advertisement) = await found.Task.WaitAsync(TimeSpan.FromSeconds(5));
            remote.StopScanning();
            Console.WriteLine($"  StartScanning: found {device.UUID} \"{advertisement.CompleteLocalName}\"");
            Console.WriteLine($"  Connect: {await device.Connect(5000)}");

            // Single throws unless exactly one service comes back for the filter.
            var information = (await device.DiscoverServices(new List<Guid> { BLEConstants.DeviceInformation })).Single();
            var name = (await information.DiscoverCharacteristics()).Single(c => c.UUID == ManufacturerName);
            // Read returns a status; the bytes land in name.Data, which is then decoded as UTF-8.
            Console.WriteLine($"  Read manufacturer name: {await name.Read()} \"{Encoding.UTF8.GetString(name.Data)}\"");
            // Single throws unless the GN service has exactly one characteristic.
            var fitting = (await (await device.DiscoverServices(new List<Guid> { BLEConstants.GNService })).Single().DiscoverCharacteristics()).Single();
            Console.WriteLine($"  Write {fitting.UUID} 03: {await fitting.Write(new byte[] { 3 })}");
            // Convert.ToHexString prints the single byte as "03" when the write was kept.
            Console.WriteLine($"  Read it back: {await fitting.Read()} {Convert.ToHexString(fitting.Data)}");
            proxy.CloseAllDevices();
        }

        /// <summary>
        /// The peripheral serving the phone's BLE on one end of a channel, a remote Central sending commands on the other.
        /// </summary>
        private static async Task RunPeripheral(IBLEManager ble, SimulatedInstrument instrument)
        {
            Console.WriteLine("Remote Central through the remote-communication peripheral:");
            var (peripheralEnd, centralEnd) = InMemoryChannel.CreatePair();
            var central = new Central(centralEnd);
            using var peripheral = new RemoteCommunicationPeripheral(peripheralEnd, new XBLEManager(ble, new InlineInvoker()), new NullLoggerFactory());

            // The device ID comes from the first DeviceUpdate event that has Added set.
            Print("StartScan", await central.RequestAsync(new StartScanCommand { Parameters = { Timeout = TimeSpan.FromSeconds(30) } }));
            var deviceId = (await central.WaitForEventAsync<DeviceUpdateEvent>(e => e.Added)).DeviceId;
            Console.WriteLine($"  DeviceUpdate: added {deviceId}");
            Print("Connect", await central.RequestAsync(new ConnectCommand { DeviceId = deviceId }));
            var services = (DiscoverServicesResponse)await central.RequestAsync(new DiscoverServicesCommand { DeviceId = deviceId });
            Print("DiscoverServices", services, string.Join(", ", services.Services));
            // Every service's characteristics are discovered before the read, write and notify
            // commands below; these responses are not checked.
            foreach (var service in services.Services)
                await central.RequestAsync(new DiscoverCharacteristicsCommand { DeviceId = deviceId, ServiceId = service });

            var read = (ReadCharacteristicResponse)await central.RequestAsync(new ReadCharacteristicCommand
            {
                DeviceId = deviceId, ServiceId = new Uuid(BLEConstants.DeviceInformation), CharacteristicId = new Uuid(ManufacturerName)
            });
            Print("ReadCharacteristic manufacturer name", read, $"\"{Encoding.UTF8.GetString(read.Value)}\"");
            Print("WriteCharacteristic 07 08", await central.RequestAsync(new WriteCharacteristicCommand
            {
                DeviceId = deviceId, ServiceId = new Uuid(BLEConstants.GNService), CharacteristicId = new Uuid(Fitting),
                Parameters = { Value = new byte[] { 7, 8 } }
            }));
            Print("SetNotificationsStatus battery level", await central.RequestAsync(new SetNotificationsStatusCommand
            {
                DeviceId = deviceId, ServiceId = new Uuid(BatteryService), CharacteristicId = new Uuid(BatteryLevel), Parameters = { Enable = true }
            }));
            // Changed only after notifications are enabled, so the event can arrive; 41 prints as
            // hex "29".
            instrument.Characteristic(BatteryLevel).Change(new byte[] { 41 });
            var notification = await central.WaitForEventAsync<NotificationReceivedEvent>();
            Console.WriteLine($"  NotificationReceived: {notification.CharacteristicId} {Convert.ToHexString(notification.Data)}");

            // A fresh random GUID matches no scanned device, so this prints an error response.
            Print("Connect to an unknown device", await central.RequestAsync(new ConnectCommand { DeviceId = Guid.NewGuid() }));
        }

        /// <summary>
        /// ErrorMessage is quoted only when non-null, and the result is appended only when given.
        /// </summary>
        private static void Print(string command, ResponseBase response, string result = null) =>
            Console.WriteLine($"  {command}: {response.Error}{(response.ErrorMessage == null ? "" : $" \"{response.ErrorMessage}\"")}{(result == null ? "" : $" {result}")}");
    }
}
