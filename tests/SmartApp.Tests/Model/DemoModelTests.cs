using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;
using Xunit;

namespace SmartApp.Tests.Model
{
    public class DemoModelTests
    {
        [Fact]
        public async Task DemoModeGivesTwoConnectedDemoInstrumentsAndSwitchesBack()
        {
            // Registers the model managers in the registry before the model is fetched.
            ModelSetup.Install();
            var model = await Singleton.Get<IHearingModel>();
            var changes = 0;
            model.HearingSystemChanged += (sender, e) => changes++;

            model.DemoMode = true;
            var demo = model.CurrentHearingSystem;

            // Both sides of the demo system must come up connected, each with the same four manual
            // programs.
            foreach (var instrument in new[] { demo.HILeft, demo.HIRight })
            {
                Assert.Equal(HearingInstrumentState.Connected, instrument.State);
                Assert.Equal(new[] { "Everyday", "Noise", "Music", "Outdoor" }, instrument.ManualPrograms.Select(p => p.Name));
            }

            model.DemoMode = false;

            // Leaving demo mode hands back the same live system instance, not a new one.
            Assert.Same(model.LiveHearingSystem, model.CurrentHearingSystem);
            // Exactly two changes: one into demo mode and one back.
            Assert.Equal(2, changes);
        }

        [Fact]
        public async Task DemoInstrumentsTakeProgramVolumesAndGains()
        {
            ModelSetup.Install();
            var model = await Singleton.Get<IHearingModel>();
            model.DemoMode = true;
            var instrument = model.CurrentHearingSystem.HILeft;
            var changed = new System.Collections.Generic.List<string>();
            ((System.ComponentModel.INotifyPropertyChanged)instrument).PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // The index is set on the system; the assertion below reads it from the left
            // instrument.
            model.CurrentHearingSystem.SetSelectedProgramIndex(ProgramIndex.P3);
            instrument.MicrophoneVolume = new Volume(120, false);
            // Volume 0 and muted, so Muted is checked rather than the level.
            instrument.DeviceVolume = new Volume(0, true);
            var gains = instrument.GainInfo;
            gains.Bass = 8;
            // The edited gains are handed back through SetGainInfo; the assertion reads them back
            // from the instrument.
            instrument.SetGainInfo(gains, false);

            Assert.Equal(ProgramIndex.P3, instrument.SelectedProgramIndex);
            Assert.Equal(120, instrument.MicrophoneVolume.CurrentVolume);
            Assert.True(instrument.DeviceVolume.Muted);
            Assert.Equal(8, instrument.GainInfo.Bass);
            Assert.Contains("SelectedProgramIndex", changed);
            Assert.Contains("MicrophoneVolume", changed);
            Assert.Contains("DeviceVolume", changed);
            Assert.Contains("GainInfo", changed);
            // Switched back so later tests get the live system.
            model.DemoMode = false;
        }
    }
}
