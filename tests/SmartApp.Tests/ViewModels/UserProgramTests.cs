using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Programs;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using SmartApp.ViewModel.InApp;
using SmartApp.ViewModel.InApp.Home;
using SmartApp.ViewModel.Onboarding;
using Xunit;

namespace SmartApp.Tests.ViewModels
{
    public class UserProgramTests
    {
        /// <summary>
        /// The location edit is the icon selection's next step on iOS only (on Android the icon selection goes home), so the
        /// screen tests (Views.ProgramTests) do not reach it: a user program made as the icon selection makes it, then its location.
        /// </summary>
        [Fact]
        public async Task AUserProgramsLocationIsSavedAndHomeDeletesItWithTheProgram()
        {
            AppTests.Launch();
            var welcome = ViewPart<WelcomeViewModel>.Show(() => new WelcomeViewModel());
            welcome.Tap(vm => vm.StartDemoCommand);
            await welcome.WaitForVisit("HomeView");
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            // All is true on an empty set, so an empty device list passes this wait at once.
            await LiveModelTests.WaitUntil(() => connectionService.Devices.Values.All(d => d.State == SoundProcessorState.Connected), 20);
            var programs = Mvx.IoCProvider.Resolve<IProgramRepository>();
            var home = HomeViewModel.Instance;
            // Copies the active program. The read below depends on this call having finished
            // before it.
            AppTests.OnMainThread(() => connectionService.CreateAddAndActivateNewUserDefinedProgram(programs.Programs.First(p => p.IsActive), "udp_icon_music_default", null, "Concert hall"));
            var created = programs.Programs.Single(p => p.Name == "Concert hall");

            var locationEdit = ViewPart<ProgramPlusLocationEditViewModel>.Show(() => new ProgramPlusLocationEditViewModel(created.Id, created.IconPathNormal, created.Name));
            AppTests.OnMainThread(() => locationEdit.ViewModel.OnUseLocation(Mvx.IoCProvider.Resolve<IPermissionService>()));
            AppTests.OnMainThread(() =>
            {
                // Set after OnUseLocation; these are the values checked once saved.
                locationEdit.ViewModel.Latitude = 55.68;
                locationEdit.ViewModel.Longitude = 12.57;
            });
            locationEdit.Tap(vm => vm.GoToNextViewCommand);
            // Saving the location ends at root, not at a named view.
            await locationEdit.WaitForVisit("root");

            var locations = Mvx.IoCProvider.Resolve<ILocationRepository>();
            var location = locations.GetByProgramId(created.Id);
            // The exact doubles are compared, so the location must be stored unchanged.
            Assert.Equal((55.68, 12.57), (location.Latitude, location.Longitude));

            var homeView = ViewPart<HomeViewModel>.Show(() => home);
            // Deleting must remove the program, its location and its selector item together.
            homeView.Tap(vm => vm.DeleteProgramCommand, created.Id);
            Assert.Null(programs.GetById(created.Id));
            Assert.Null(locations.GetByProgramId(created.Id));
            Assert.DoesNotContain(home.ProgramSelector.ProgramItems, item => item.Id == created.Id);
        }
    }
}
