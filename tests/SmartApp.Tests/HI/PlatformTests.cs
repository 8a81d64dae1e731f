using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Common;
using CyveZo.App.HI;
using CyveZo.App.HI.DevInfo;
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.GN;
using CyveZo.App.Tracing;
using SmartApp.Tests.BLE;
using Simulation;
using Xunit;

namespace SmartApp.Tests.HI
{
    public class PlatformTests
    {
        /// <summary>
        /// Key of the volume value in the simulated instrument, used both to check writes and to
        /// raise changes.
        /// </summary>
        private const string MicAttenuation = "CyveZo.App.HI.GN.GNMicAttenuation";

        /// <summary>The managers as the app installs them, and a platform on a connected simulated instrument.</summary>
        private static async Task<IHIPlatform> Connect(DroidBLE ble)
        {
            // Registered again on every call, so a second Connect in the same test uses the same
            // kinds of managers.
            Singleton.Set<ITracer>(new LazySingletonFactory(() => NoopTracerFactory.Create()));
            Singleton.Set<IGATTDescriptionManager>(new BLENameManagerFactory());
            Singleton.Set<IHIPlatformDeviceManager>(new HIPlatformDeviceManagerFactory());
            var manager = await Singleton.Get<IHIPlatformDeviceManager>();
            var device = ble.Manager.CreateDevice(DroidBLE.Uuid(ble.Instrument));
            // The BLE link is opened first, with a 5000 timeout, before the platform manager
            // connects over it.
            await device.Connect(5000);
            return await manager.Connect(device, null);
        }

        private static SimulatedHearingInstrument Instrument(DroidBLE ble) => (SimulatedHearingInstrument)ble.Instrument;

        /// <summary>
        /// Caps the wait at 5 s, so a notification that never comes fails the test instead of
        /// hanging it.
        /// </summary>
        private static async Task<T> Within<T>(TaskCompletionSource<T> source) => await source.Task.WaitAsync(TimeSpan.FromSeconds(5));

        [Fact]
        public async Task P5AndP6InstrumentsGetTheirPlatforms()
        {
            // Each simulated instrument gets its own address so two in one test, or in different
            // tests, do not collide.
            using var p5 = new DroidBLE("7C:A1:5D:00:05:11", "P5Instrument");
            using var p6 = new DroidBLE("7C:A1:5D:00:06:11", "P6Instrument");

            var characteristicsBased = await Connect(p5);
            var handleBased = await Connect(p6);

            // A P5 instrument comes up trusted straight away; a P6 one stays Connected until a
            // trusted bond is made.
            Assert.Equal(HIInterfaceType.Palpatine5, characteristicsBased.InterfaceType);
            Assert.Equal(HIPlatformConnectionState.TrustedConnected, characteristicsBased.State);
            Assert.Equal(HIInterfaceType.Palpatine6, handleBased.InterfaceType);
            Assert.Equal(HIPlatformConnectionState.Connected, handleBased.State);
        }

        [Fact]
        public async Task PropertiesAreReadWrittenAndNotified()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:05:12", "P5Instrument");
            var platform = await Connect(ble);

            var program = await platform.Get<GNCurrentActiveProgram>();
            var selector = await platform.Get<GNProgramNameSelector>();
            var name = await platform.Get<GNProgramName>();
            var fitted = await platform.Get<GNFittedPrograms>();
            var volume = await platform.Get<GNMicAttenuation>();
            var battery = await platform.Get<GNBatteryLevel>();
            var firmware = await platform.Get<DevInfoFWRevision>();
            // Several properties are read in one call. The name is read only after the selector is
            // set to 2, so it is the name of program 2.
            await platform.Read(new IHIProperty[] { program, fitted, volume, battery, firmware });
            await selector.SetProgramNameSelector(2);
            await name.Read();

            Assert.Equal(0, program.GetCurrentActiveProgram());
            Assert.Equal("Music", name.GetProgramName());
            // Checks the first five entries of the mask: programs 0 to 3 fitted, 4 not.
            Assert.Equal(new[] { true, true, true, true, false }, Enumerable.Range(0, 5).Select(i => fitted.GetProgramMask()[i]));
            // 0x10 is an attenuation of 16.
            Assert.Equal(0x10, volume.GetAttenuation());
            Assert.Equal(90, battery.GetBatteryLevel());
            Assert.Equal("1.2.0", firmware.GetFirmwareRevision());

            await program.SetCurrentActiveProgram(1);
            await volume.SetAttenuation(4);
            // Each write arrives at the instrument as the single raw byte.
            Assert.Equal(new byte[] { 1 }, Instrument(ble).Value("CyveZo.App.HI.GN.GNCurrentActiveProgram"));
            Assert.Equal(new byte[] { 4 }, Instrument(ble).Value(MicAttenuation));

            var changed = new TaskCompletionSource<byte>();
            battery.OnPropertyChanged += p => changed.TrySetResult(((GNBatteryLevel)p).GetBatteryLevel());
            // Gives the platform time to set up notifications before the value changes on the
            // instrument.
            await Task.Delay(200);
            Instrument(ble).Change("CyveZo.App.HI.GN.GNBatteryLevel", new byte[] { 20 });
            Assert.Equal(20, await Within(changed));
        }

        [Fact]
        public async Task ATrustedBondIsCreatedByBootAndReestablished()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:06:12", "P6Instrument");
            var platform = await Connect(ble);
            var states = new System.Collections.Generic.List<HIPlatformConnectionState>();
            platform.OnConnectionStateChanged += (p, state) => states.Add(state);

            var information = await platform.CreateTrustedBondUsingBoot(default);

            Assert.Equal(HIPlatformConnectionState.TrustedConnected, platform.State);
            Assert.Equal(HIPlatformTrustedBondMethod.TrustedBondCreated, platform.TrustedBondMethod);
            // After bonding the instrument stops accepting boot, so the returned bond information
            // is the only way back to a trusted state.
            Assert.False(Instrument(ble).AcceptsBoot);

            // Dropping and reappearing leaves the platform Connected but untrusted, so the kept
            // bond information has to be presented again.
            Instrument(ble).GoAway();
            Instrument(ble).Appear();
            await platform.WaitFor(HIPlatformConnectionState.Connected);
            await platform.EstablishTrustedBond(information);

            Assert.Equal(HIPlatformConnectionState.TrustedConnected, platform.State);
            Assert.Equal(information.Index, platform.CurrentTrustedBondInformation.Value.Index);
            Assert.Equal(new[] { HIPlatformConnectionState.TrustedConnected, HIPlatformConnectionState.Disconnected, HIPlatformConnectionState.Connecting,
                HIPlatformConnectionState.Connected, HIPlatformConnectionState.TrustedConnected }, states);
            // A wrong key at a known index is refused as an authentication failure; index 9 with
            // the right key is refused as an unsupported shared index.
            await Assert.ThrowsAsync<AuthNotAcceptedException>(() => platform.EstablishTrustedBond(new TrustedBondInformation(information.Index, new byte[32])));
            await Assert.ThrowsAsync<SharedIndexNotSupportedException>(() => platform.EstablishTrustedBond(new TrustedBondInformation(9, information.Key)));
        }

        [Fact]
        public async Task APasscodeBondsAndAWrongOneIsRefusedWithTheAttemptsLeft()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:06:13", "P6Instrument");
            // Set before Connect, so the platform already sees this type when it connects and asks
            // for a passcode.
            Instrument(ble).Change("CyveZo.App.HI.GN.GNHIType", new byte[] { 2 });
            var platform = await Connect(ble);

            Assert.Equal(HIPlatformTrustedBondMethod.Passcode, platform.TrustedBondMethod);
            await Assert.ThrowsAsync<AppAuthPasscodeNotAcceptedException>(() => platform.CreateTrustedBondUsingPasscode("9999"));
            // One wrong attempt leaves two, and the platform stays Connected rather than dropping.
            Assert.Equal(2u, await platform.GetPasscodeAttemptsLeft());
            Assert.Equal(HIPlatformConnectionState.Connected, platform.State);

            await platform.CreateTrustedBondUsingPasscode("1234");

            Assert.Equal(HIPlatformConnectionState.TrustedConnected, platform.State);
        }

        [Fact]
        public async Task PropertiesThatNeedTheTrustedBondTravelEncrypted()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:06:14", "P6Instrument");
            var platform = await Connect(ble);
            var volume = await platform.Get<GNMicAttenuation>();

            var name = await platform.Get<GNProgramName>();

            // Before the bond, a protected property cannot be read.
            await Assert.ThrowsAsync<HIPlatformException>(() => volume.Read());
            await platform.CreateTrustedBondUsingBoot(default);
            await name.SetProgramName("My program");

            // Past the first three bytes, the last command sent differs from the plain UTF-8 name,
            // yet the instrument stores the plain name, so the payload was encrypted and decrypted
            // on the way.
            var sent = Instrument(ble).Commands.Last().Skip(3);
            Assert.NotEqual(Encoding.UTF8.GetBytes("My program"), sent);
            Assert.Equal("My program", Encoding.UTF8.GetString(Instrument(ble).Value("CyveZo.App.HI.GN.GNProgramName")));
            await name.Read();
            Assert.Equal("My program", name.GetProgramName());
            var changed = new TaskCompletionSource<byte>();
            volume.OnPropertyChanged += p => changed.TrySetResult(((GNMicAttenuation)p).GetAttenuation());
            await Task.Delay(200);
            Instrument(ble).Change(MicAttenuation, new byte[] { 7 });
            Assert.Equal(7, await Within(changed));
        }

        [Fact]
        public async Task DisconnectTearsThePlatformDownAndAReconnectReinitialisesIt()
        {
            using var ble = new DroidBLE("7C:A1:5D:00:05:13", "P5Instrument");
            var platform = await Connect(ble);
            var volume = await platform.Get<GNMicAttenuation>();

            Instrument(ble).GoAway();
            await platform.WaitFor(HIPlatformConnectionState.Disconnected);
            Instrument(ble).Appear();
            // A P5 instrument comes back trusted on its own, and a property fetched before the
            // drop still reads.
            await platform.WaitFor(HIPlatformConnectionState.TrustedConnected);
            await volume.Read();
            Assert.Equal(0x10, volume.GetAttenuation());

            var manager = await Singleton.Get<IHIPlatformDeviceManager>();
            // An explicit disconnect removes the platform from the manager and also closes the BLE
            // link.
            manager.Disconnect(platform);

            Assert.Equal(HIPlatformConnectionState.Disconnected, platform.State);
            Assert.Null(manager.Get(platform.Device));
            Assert.Equal(global::BLE.BLEDeviceState.Disconnected, platform.Device.State);
        }
    }

    internal static class PlatformWaits
    {
        /// <summary>
        /// Polls every 50 ms and fails after 15 s (about 300 polls), naming the state it was stuck
        /// in.
        /// </summary>
        public static async Task WaitFor(this IHIPlatform platform, HIPlatformConnectionState state)
        {
            for (var waited = 0; platform.State != state; waited += 50)
            {
                Assert.True(waited < 15000, $"still {platform.State}, not {state}");
                await Task.Delay(50);
            }
        }
    }
}
