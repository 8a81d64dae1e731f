using System.Threading.Tasks;
using MvvmCross;
using SmartApp.Core.Services.Settings;
using SmartApp.Tests.App;
using SmartApp.ViewModel.InApp.Home;
using SmartApp.ViewModel.Onboarding;
using Xunit;

namespace SmartApp.Tests.ViewModels
{
    /// <summary>What the home screen's view model does that no view of 017 offers yet: the demo's exit (Views/HomeTests plays the rest).</summary>
    public class HomeTests
    {
        [Fact]
        public async Task TheDemoStartedFromWelcomeExitsFromHomeToWelcome()
        {
            AppTests.Launch();
            var welcome = ViewPart<WelcomeViewModel>.Show(() => new WelcomeViewModel());
            welcome.Tap(vm => vm.StartDemoCommand);
            await welcome.WaitForVisit("HomeView");
            // Starting the demo from Welcome must switch the stored setting on before home is
            // shown.
            Assert.True(Mvx.IoCProvider.Resolve<ISettingsService>().DemoMode);

            // The instance the app created, not a new one, so the exit works on the running demo.
            var home = ViewPart<HomeViewModel>.Show(() => HomeViewModel.Instance);
            home.Tap(vm => vm.ExitDemoModeCommand);
            await home.WaitForVisit("WelcomeView");
        }
    }
}
