using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;
using SmartApp.Tests.BLE;
using Simulation;
using Xunit;

namespace SmartApp.Tests.Model
{
    public class LiveModelTests
    {
        /// <summary>A left and a right simulated P6 instrument in range; the connection manager of the test stops with them.</summary>
        internal sealed class Pair : IDisposable
        {
            /// <summary>
            /// Both are loaded from the same P6 profile and differ only in the side set below.
            /// </summary>
            public readonly SimulatedHearingInstrument Left, Right;
            /// <summary>
            /// Filled in once a test fetches the connection manager, so Dispose can stop it. It
            /// stays null if none was fetched, which Dispose allows for.
            /// </summary>
            public IConnectionManager Connection;

            public Pair(string left, string right)
            {
                Left = (SimulatedHearingInstrument)SimulatedInstrument.Load("P6Instrument", left);
                Right = (SimulatedHearingInstrument)SimulatedInstrument.Load("P6Instrument", right);
                // Set before either instrument appears, so Right carries its side from the first
                // discovery on; Left keeps the profile's value.
                Right.Change("CyveZo.App.HI.GN.GNLeftRight", new byte[] { 1 });
                Left.Appear();
                Right.Appear();
            }

            public void Dispose()
            {
                // The manager is stopped first, while both instruments are still in range.
                Connection?.SuspendConnectionManager();
                Connection?.CancelDiscoveryAttempt();
                Left.GoAway();
                Right.GoAway();
            }
        }

        /// <summary>The app drives the model from its main thread.</summary>
        internal static void OnMainThread(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        /// <summary>
        /// Polls every 100 ms and fails by assertion once the checks have used up the limit. Time
        /// is counted in steps, not by the clock, so slow conditions stretch it. A condition that
        /// is already true returns at once.
        /// </summary>
        internal static async Task WaitUntil(Func<bool> condition, int seconds = 40)
        {
            for (var waited = 0; !condition(); waited += 100)
            {
                // With seconds = 10, the 101st false check fails after 100 delays.
                Assert.True(waited < seconds * 1000, "timed out");
                await Task.Delay(100);
            }
        }

        /// <summary>The model as the app creates it, after a discovery of the pair.</summary>
        internal static async Task<(IHearingSystem System, IConnectionManager Connection)> Discover(Pair pair)
        {
            // Clears the stored preferences each time, so no bond from an earlier test is found.
            ModelSetup.Install();
            var model = await Singleton.Get<IHearingModel>();
            var connection = pair.Connection = await Singleton.Get<IConnectionManager>();
            // The posted action runs later on the main thread, so the result is only seen through
            // the wait below.
            OnMainThread(() => connection.TriggerDiscoveryAttempt(true, DroidBLE.Uuid(pair.Left), DroidBLE.Uuid(pair.Right)));
            var system = model.LiveHearingSystem;
            await WaitUntil(() => system.HILeft.State == HearingInstrumentState.Connected && system.HIRight.State == HearingInstrumentState.Connected);
            return (system, connection);
        }

        [Fact]
        public async Task DiscoveryBondsThePairAndTheLiveInstrumentsComeUpConnected()
        {
            using var pair = new Pair("7C:A1:5D:00:16:01", "7C:A1:5D:00:16:02");

            var (system, connection) = await Discover(pair);

            Assert.Equal(ConnectionManagerTrustedBondPhase.TrustedConnected, connection.TrustedBondPhase);
            Assert.NotNull(connection.GetTrustedBondInformation(DroidBLE.Uuid(pair.Left)));
            // These names come from DemoProgramName in ModelSetup, for environment ids 1 to 4.
            Assert.Equal(new[] { "Everyday", "Noise", "Music", "Outdoor" }, system.HILeft.ManualPrograms.Select(p => p.Name));
            Assert.Equal(0x10, system.HILeft.MicrophoneVolume.CurrentVolume);
            Assert.Equal(90, system.HIRight.BatteryLevel);
        }

        [Fact]
        public async Task ProgramAndVolumeReachTheInstrumentAndItsChangesReachTheModel()
        {
            using var pair = new Pair("7C:A1:5D:00:16:03", "7C:A1:5D:00:16:04");
            var (system, connection) = await Discover(pair);

            OnMainThread(() =>
            {
                system.SetSelectedProgramIndex(ProgramIndex.P2);
                system.HIRight.MicrophoneVolume = new Volume(0x30, false);
            });
            // P2 is written as 1, so the program index is zero based. The volume reaches
            // GNMicAttenuation unchanged.
            await WaitUntil(() => pair.Left.Value("CyveZo.App.HI.GN.GNCurrentActiveProgram")[0] == 1 && pair.Right.Value("CyveZo.App.HI.GN.GNMicAttenuation")[0] == 0x30, 10);

            pair.Left.Change("CyveZo.App.HI.GN.GNBatteryLevel", new byte[] { 15 });
            await WaitUntil(() => system.HILeft.BatteryLevel == 15, 10);
            // The program was set on the system, so the right side reports P2 too, though only the
            // left's value was checked.
            Assert.Equal(ProgramIndex.P2, system.HIRight.SelectedProgramIndex);
        }

        [Fact]
        public async Task ForgettingClearsTheBondAndTheNextDiscoveryBondsAnew()
        {
            using var pair = new Pair("7C:A1:5D:00:16:05", "7C:A1:5D:00:16:06");
            var (system, connection) = await Discover(pair);
            // Kept so the bond made after forgetting can be shown to be a new one.
            var first = connection.GetTrustedBondInformation(DroidBLE.Uuid(pair.Left)).Value;

            OnMainThread(() => connection.ForgetSystem(true));
            await WaitUntil(() => connection.GetTrustedBondInformation(DroidBLE.Uuid(pair.Left)) == null, 10);
            Assert.Equal(HearingSystemConfiguration.None, system.GetHearingSystemConfiguration());

            pair.Left.Reboot();
            pair.Right.Reboot();
            OnMainThread(() => connection.TriggerDiscoveryAttempt(true, DroidBLE.Uuid(pair.Left), DroidBLE.Uuid(pair.Right)));
            await WaitUntil(() => connection.GetTrustedBondInformation(DroidBLE.Uuid(pair.Left)) != null && system.HILeft.State == HearingInstrumentState.Connected);

            // A new bond must not reuse the index of the forgotten one.
            Assert.NotEqual(first.Index, connection.GetTrustedBondInformation(DroidBLE.Uuid(pair.Left)).Value.Index);
        }

        [Fact]
        public async Task AnInstrumentThatRefusesTheBondEndsTheDiscoveryWithItsFailure()
        {
            using var pair = new Pair("7C:A1:5D:00:16:07", "7C:A1:5D:00:16:08");
            // Both sides refuse, so no bond can be made.
            pair.Left.AcceptsBoot = false;
            pair.Right.AcceptsBoot = false;
            ModelSetup.Install();
            var connection = pair.Connection = await Singleton.Get<IConnectionManager>();
            var errors = new System.Collections.Generic.List<Exception>();
            // Subscribed before the discovery is posted, so no error raised during it is missed.
            connection.AuthenticationError += e => errors.Add(e);

            OnMainThread(() => connection.TriggerDiscoveryAttempt(true, DroidBLE.Uuid(pair.Left), DroidBLE.Uuid(pair.Right)));
            // Idle alone can hold before the posted attempt starts. A status other than NotIdle
            // waits for the outcome.
            await WaitUntil(() => connection.DiscoverState == ConnectionManagerDiscoverState.Idle && connection.DiscoverIdleStatus != ConnectionManagerDiscoverIdleStatus.NotIdle, 60);

            Assert.Equal(ConnectionManagerDiscoverIdleStatus.FailedHIsDisconnected, connection.DiscoverIdleStatus);
            Assert.Contains(errors, e => e is CyveZo.App.HI.HIWaitsForRebootException);
        }
    }
}
