using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BLE;
using BLE.Remote;
using Remote.Example;
using Xunit;

namespace SmartApp.Tests.BLE
{
    public class RemoteBLETests
    {
        [Fact]
        public async Task ARemoteManagerScansConnectsReadsAndWritesThroughTheProxy()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:03:11");
            // The client side drives the remote manager, and the host side feeds the proxy over
            // the Android manager.
            var (client, host) = InMemoryBLEChannel.CreatePair();
            var proxy = new BLEProxy(host, ble.Manager);
            // This manager reaches the simulated instrument only through the proxy.
            var remote = (IBLEManager)await new RemoteManagerFactory(client).CreateInstance();
            remote.Initialize();
            var found = new TaskCompletionSource<(IBLEDevice Device, BLEAdvertisementPackage Advertisement)>();

            remote.StartScanning((device, advertisement, rssi) => found.TrySetResult((device, advertisement)), null);
            var (device, advertisement) = await found.Task.WaitAsync(TimeSpan.FromSeconds(5));
            remote.StopScanning();

            Assert.Equal(DroidBLE.Uuid(ble.Instrument), device.UUID);
            Assert.Equal("Basic HI", advertisement.CompleteLocalName);
            Assert.Equal(BLEDeviceState.Connected, await device.Connect(5000));
            var service = (await device.DiscoverServices(new List<Guid> { BLEConstants.DeviceInformation })).Single();
            var name = (await service.DiscoverCharacteristics()).Single(c => c.UUID == Guid.Parse("00002a29-0000-1000-8000-00805f9b34fb"));
            // Through the proxy the status is SUCCESS, while the Android manager itself reports
            // OK.
            Assert.Equal(BLEStatusCode.SUCCESS, await name.Read());
            Assert.Equal("CyveZo", Encoding.UTF8.GetString(name.Data));

            var gn = (await device.DiscoverServices(new List<Guid> { BLEConstants.GNService })).Single();
            // Single: in this instrument the GN service has one characteristic.
            var fitting = (await gn.DiscoverCharacteristics()).Single();
            Assert.Equal(BLEStatusCode.SUCCESS, await fitting.Write(new byte[] { 3 }));
            Assert.Equal(new byte[] { 3 }, ble.Instrument.Characteristic(fitting.UUID).Value);
            Assert.Equal(BLEBondState.Bonded, await device.CreateBond().WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal(247u, await device.RequestMTU(517));

            var hostState = new TaskCompletionSource<BLEState>();
            // Subscribed before Bluetooth is disabled, so the Off state sent by the host is not
            // missed.
            remote.OnStateChanged += state => hostState.TrySetResult(state);
            Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Disable();
            try
            {
                Assert.Equal(BLEState.Off, await hostState.Task.WaitAsync(TimeSpan.FromSeconds(5)));
                Assert.Equal(BLEState.Off, remote.State);
            }
            finally
            {
                // Runs even if an assertion fails, so Bluetooth comes back on and the proxy's
                // devices are closed.
                Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Enable();
                proxy.CloseAllDevices();
            }
        }
    }
}
