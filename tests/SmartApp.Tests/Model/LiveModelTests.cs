using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using Model;
using SmartApp.Tests.BLE;
using Simulation;
using Xunit;

namespace SmartApp.Tests.Model
{
    public class LiveModelTests
    {
        /// <summary>A left and a right simulated P6 instrument in range.</summary>
        private sealed class Pair : IDisposable
        {
            public readonly SimulatedHearingInstrument Left, Right;

            public Pair(string left, string right)
            {
                Left = (SimulatedHearingInstrument)SimulatedInstrument.Load("P6Instrument", left);
                Right = (SimulatedHearingInstrument)SimulatedInstrument.Load("P6Instrument", right);
                Right.Change("CyveZo.App.HI.GN.GNLeftRight", new byte[] { 1 });
                Left.Appear();
                Right.Appear();
            }

            public void Dispose()
            {
                Left.GoAway();
                Right.GoAway();
            }
        }

        /// <summary>The app drives the model from its main thread.</summary>
        private static void OnMainThread(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        private static async Task WaitUntil(Func<bool> condition, int seconds = 40)
        {
            for (var waited = 0; !condition(); waited += 100)
            {
                Assert.True(waited < seconds * 1000, "timed out");
                await Task.Delay(100);
            }
        }

        [Fact]
        public async Task DiscoveryBondsThePairAndTheLiveInstrumentsComeUpConnected()
        {
            LogProvider.LogManager = new ConsoleLogManager();
            using var pair = new Pair("7C:A1:5D:00:16:01", "7C:A1:5D:00:16:02");
            ModelSetup.Install();
            var model = await Singleton.Get<IHearingModel>();
            var connection = await Singleton.Get<IConnectionManager>();
            var phases = new System.Collections.Generic.List<ConnectionManagerTrustedBondPhase>();
            connection.TrustedBondPhaseChanged += phase => phases.Add(phase);

            OnMainThread(() => connection.TriggerDiscoveryAttempt(true, DroidBLE.Uuid(pair.Left), DroidBLE.Uuid(pair.Right)));
            var system = model.LiveHearingSystem;
            await WaitUntil(() => system.HILeft.State == HearingInstrumentState.Connected && system.HIRight.State == HearingInstrumentState.Connected);

            Assert.Equal(ConnectionManagerTrustedBondPhase.TrustedConnected, connection.TrustedBondPhase);
            Assert.Equal(new[] { "Everyday", "Noise", "Music", "Outdoor" }, system.HILeft.ManualPrograms.Select(p => p.Name));
            Assert.Equal(0x10, system.HILeft.MicrophoneVolume.CurrentVolume);
            Assert.Equal(90, system.HIRight.BatteryLevel);
        }
    }
}
