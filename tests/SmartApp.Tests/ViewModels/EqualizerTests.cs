using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json.Linq;
using SmartApp.Core.Services.Connection;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using SmartApp.ViewModel.InApp.Equalizer;
using SmartApp.ViewModel.InApp.Home;
using SmartApp.ViewModel.Onboarding;
using Xunit;

namespace SmartApp.Tests.ViewModels
{
    public class EqualizerTests
    {
        /// <summary>
        /// Starts the demo from the welcome screen and opens the equalizer of the active program from the home screen;
        /// the equalizer's view model is created from the route's ProgramId, as its view would.
        /// </summary>
        internal static async Task<ViewPart<EqualizerViewModel>> OpenEqualizer()
        {
            Screens.Launch();
            var welcome = ViewPart<WelcomeViewModel>.Show(() => new WelcomeViewModel());
            welcome.Tap(vm => vm.StartDemoCommand);
            await welcome.WaitForVisit("HomeView");
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            await LiveModelTests.WaitUntil(() => connectionService.Devices.Values.All(d => d.State == SoundProcessorState.Connected), 20);
            var home = ViewPart<HomeViewModel>.Show(() => HomeViewModel.Instance);
            AppTests.OnMainThread(() => home.ViewModel.HandleViewAppearing());
            home.Tap(vm => vm.ShowEqualizerViewCommand);
            await home.WaitForVisit("EqualizerView");
            var programId = (string)JObject.Parse(home.Routes.Last().Payload)["ProgramId"];
            var equalizer = ViewPart<EqualizerViewModel>.Show(() => new EqualizerViewModel(programId));
            return equalizer;
        }

        [Fact]
        public async Task BassMiddleTrebleAndAPresetReachTheSoundProcessorsResetRestoresThemAndNextGoesToTheIconSelection()
        {
            var equalizer = await OpenEqualizer();
            var devices = Mvx.IoCProvider.Resolve<IConnectionService>().Devices;
            var levels = () => devices.Values.Select(d => (d.BassLevel, d.MiddleLevel, d.TrebleLevel)).Distinct().Single();

            AppTests.OnMainThread(() =>
            {
                equalizer.ViewModel.BassValue = 80;
                equalizer.ViewModel.MidValue = 50;
                equalizer.ViewModel.TrebleValue = 30;
            });
            Assert.Equal((2, -1, -3), levels());

            var preset = equalizer.ViewModel.Presets.First(p => p.BassOffSet != 0);
            AppTests.OnMainThread(() => equalizer.ViewModel.ActivePresetId = preset.Id);
            Assert.Equal((preset.BassOffSet, preset.MidOffset.Value, preset.TrebleOffset), levels());

            equalizer.Tap(vm => vm.ResetCommand);
            Assert.Equal((0, 0, 0), levels());
            Assert.Equal(60, equalizer.ViewModel.BassValue);

            equalizer.Tap(vm => vm.GoToNextViewCommand);
            await equalizer.WaitForVisit("ProgramPlusIconSelectionView");
            Assert.Equal(HomeViewModel.Instance.ActiveProgram.Id, (string)JObject.Parse(equalizer.Routes.Last().Payload)["ProgramId"]);
        }
    }
}
