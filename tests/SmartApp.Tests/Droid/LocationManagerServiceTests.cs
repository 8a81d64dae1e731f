using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core;
using SmartApp.Core.Messages;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Programs;
using Xunit;
using SmartApp.Tests.Model;
using static SmartApp.Tests.App.AppTests;
using Location = SmartApp.Core.Services.Locations.Location;
using Program = SmartApp.Core.Services.Programs.Program;

namespace SmartApp.Tests.Droid
{
    public class LocationManagerServiceTests
    {
        /// <summary>
        /// The phone walks into the location of a program: the location manager service tells the connection service,
        /// which changes to that program (no sound processor is in range, so it announces the change and stops there).
        /// </summary>
        [Fact]
        public async Task ThePhoneEnteringAProgramsLocationMakesTheConnectionServiceChangeToItsProgram()
        {
            Launch();
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            // The connection service runs on the live system here; demo mode is switched back on
            // at the end for later tests.
            OnMainThread(() => connectionService.SetDemoMode(false));
            await connectionService.Connect();
            var program = new Program("Office", "", ProgramSide.Both, 2, "sp_program_2_wht", 0, 0, 0, null, false) { Enabled = true };
            Mvx.IoCProvider.Resolve<IProgramRepository>().Insert(program);
            // The phone starts at 55.6800, about 0.0039° or roughly 430 m north of this point, and
            // later moves to 55.6763, roughly 22 m away.
            Mvx.IoCProvider.Resolve<ILocationRepository>().Insert(new Location("Office", 55.6761, 12.5683, Location.RadiusFixed) { ProgramId = program.Id });
            var changing = 0;
            var token = Mvx.IoCProvider.Resolve<IMvxMessenger>().SubscribeOnMainThread<DeviceUpdateMessage>(m =>
            {
                if (m.Status == DeviceUpdateState.ActiveProgramChanging)
                {
                    // The handler runs on the main thread while the test polls from another, hence
                    // the interlocked count.
                    Interlocked.Increment(ref changing);
                }
            });
            var phone = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
            phone.SetLocation(55.6800, 12.5683);

            var locationService = Mvx.IoCProvider.Resolve<ILocationManagerService>();
            await locationService.RequestLocationUpdates();
            // Compared to 4 decimals, so the first fix from the simulated phone must have been
            // delivered.
            Assert.Equal(55.68, locationService.CurrentLatitude, 4);
            // Gives the first fix time to arrive before the phone moves.
            await Task.Delay(500);
            phone.SetLocation(55.6763, 12.5683);

            await LiveModelTests.WaitUntil(() => changing == 1, 20);
            Assert.Equal(55.6763, locationService.CurrentLatitude, 4);
            // Unsubscribing and restoring demo mode keep this test's state from reaching the next
            // one.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Unsubscribe<DeviceUpdateMessage>(token);
            OnMainThread(() => connectionService.SetDemoMode(true));
        }
    }
}
