using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json.Linq;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Programs;
using SmartApp.Tests.App;
using SmartApp.ViewModel.InApp;
using SmartApp.ViewModel.InApp.Home;
using Xunit;

namespace SmartApp.Tests.ViewModels
{
    public class UserProgramTests
    {
        [Fact]
        public async Task AnIconAndANameMakeAUserProgramItsLocationIsSavedHomeListsItAndDeletesItWithItsLocation()
        {
            var equalizer = await EqualizerTests.OpenEqualizer();
            equalizer.Tap(vm => vm.GoToNextViewCommand);
            await equalizer.WaitForVisit("ProgramPlusIconSelectionView");
            var basedOn = (string)JObject.Parse(equalizer.Routes.Last().Payload)["ProgramId"];
            var iconSelection = ViewPart<ProgramPlusIconSelectionViewModel>.Show(() => new ProgramPlusIconSelectionViewModel(basedOn));
            AppTests.OnMainThread(() => iconSelection.ViewModel.Initialize());

            AppTests.OnMainThread(() =>
            {
                iconSelection.ViewModel.SelectedIconPath = iconSelection.ViewModel.GetIconItem(2).Item2;
                iconSelection.ViewModel.UpdatedProgramName = "Concert hall";
            });
            iconSelection.Tap(vm => vm.GoToNextViewCommand);
            await iconSelection.WaitForVisit("root");

            var programs = Mvx.IoCProvider.Resolve<IProgramRepository>();
            var created = programs.Programs.Single(p => p.Name == "Concert hall");
            Assert.True(created.IsUserDefined && created.IsActive);
            Assert.Equal("udp_icon_music_default", created.IconPathNormal);
            var home = HomeViewModel.Instance;
            Assert.Contains(home.ProgramSelector.ProgramItems, item => item.Id == created.Id);

            var locationEdit = ViewPart<ProgramPlusLocationEditViewModel>.Show(() => new ProgramPlusLocationEditViewModel(created.Id, created.IconPathNormal, created.Name));
            AppTests.OnMainThread(() => locationEdit.ViewModel.OnUseLocation(Mvx.IoCProvider.Resolve<IPermissionService>()));
            AppTests.OnMainThread(() =>
            {
                locationEdit.ViewModel.Latitude = 55.68;
                locationEdit.ViewModel.Longitude = 12.57;
            });
            locationEdit.Tap(vm => vm.GoToNextViewCommand);
            await locationEdit.WaitForVisit("root");

            var locations = Mvx.IoCProvider.Resolve<ILocationRepository>();
            var location = locations.GetByProgramId(created.Id);
            Assert.Equal((55.68, 12.57), (location.Latitude, location.Longitude));

            var homeView = ViewPart<HomeViewModel>.Show(() => home);
            homeView.Tap(vm => vm.DeleteProgramCommand, created.Id);
            Assert.Null(programs.GetById(created.Id));
            Assert.Null(locations.GetByProgramId(created.Id));
            Assert.DoesNotContain(home.ProgramSelector.ProgramItems, item => item.Id == created.Id);
        }
    }
}
