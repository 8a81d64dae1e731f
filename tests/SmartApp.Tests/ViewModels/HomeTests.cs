using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using SmartApp.ViewModel.InApp.Home;
using SmartApp.ViewModel.Onboarding;
using Xunit;

namespace SmartApp.Tests.ViewModels
{
    public class HomeTests
    {
        [Fact]
        public async Task TheDemoStartedFromWelcomeShowsAndControlsTheDemoInstrumentsOnHomeUntilItsExit()
        {
            Screens.Launch();
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            var welcome = ViewPart<WelcomeViewModel>.Show(() => new WelcomeViewModel());
            welcome.Tap(vm => vm.StartDemoCommand);
            await welcome.WaitForVisit("HomeView");
            Assert.True(Mvx.IoCProvider.Resolve<ISettingsService>().DemoMode);
            await LiveModelTests.WaitUntil(() => connectionService.Devices.Values.All(d => d.State == SoundProcessorState.Connected), 20);

            var home = ViewPart<HomeViewModel>.Show(() => HomeViewModel.Instance);
            var volumeChanged = new List<Side>();
            home.ViewModel.VolumeLevelChanged += (sender, side) => volumeChanged.Add(side);
            AppTests.OnMainThread(() => home.ViewModel.HandleViewAppearing());
            var items = home.ViewModel.ProgramSelector.ProgramItems;
            Assert.Equal(4, items.Count);
            Assert.All(items, item => Assert.Equal(ProgramSide.Bilateral, item.Side));
            var hearingSystem = Singleton.Get<IHearingModel>().Result.CurrentHearingSystem;
            var other = Mvx.IoCProvider.Resolve<IProgramRepository>().GetById(items.First(i => !i.Selected).Id);
            var volume = home.ViewModel.GetVolumeLevel(Side.Left) - 1;

            AppTests.OnMainThread(() =>
            {
                home.ViewModel.ProgramSelector.SelectItem(other.Id);
                home.ViewModel.SetVolumeLevel(Side.Left, volume);
                home.ViewModel.UpdateVolumeMuteState(Side.Right, true);
            });

            Assert.Equal(other.Id, home.ViewModel.ActiveProgram.Id);
            Assert.Equal(other.ProgramNumber - 1, (int)hearingSystem.HILeft.SelectedProgramIndex);
            Assert.Equal(other.ProgramNumber - 1, (int)hearingSystem.HIRight.SelectedProgramIndex);
            Assert.Equal(volume, connectionService.Devices[Side.Left].VolumeLevel);
            Assert.True(hearingSystem.HIRight.MicrophoneVolume.Muted);
            await LiveModelTests.WaitUntil(() => volumeChanged.Contains(Side.Left), 20);

            home.Tap(vm => vm.ExitDemoModeCommand);
            await home.WaitForVisit("WelcomeView");
        }
    }
}
