using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using MvvmCross.Localization;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Tests.App;
using SmartApp.Tests.BLE;
using SmartApp.Tests.Model;
using SmartApp.Tests.Views;
using SmartApp.ViewModel.FlyoutMenu;
using SmartApp.ViewModel.InApp;
using SmartApp.ViewModel.InApp.About;
using SmartApp.ViewModel.InApp.HearingTracker;
using SmartApp.ViewModel.InApp.LocateDevice;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Connectivity = Xamarin.Essentials.Connectivity;

namespace SmartApp.Tests.ViewModels
{
    public class MenuTests
    {
        /// <summary>
        /// Titles are looked up the way the app looks them up, so the asserts follow its texts.
        /// </summary>
        private static readonly MvxLanguageBinder Text = new MvxLanguageBinder("General", "Common");

        /// <summary>
        /// The menu's profile command opens the profile in the running app (the Shell's navigation); its Edit button
        /// shows the details on its second tap, as ProfileView.CmdButton_Clicked does.
        /// </summary>
        [Fact]
        public async Task TheProfileCommandOpensTheProfileWhoseEditShowsTheDetailsAndTheTermsOfUseNeedTheInternet()
        {
            await Phone.StartDemo();
            AppTests.OnMainThread(() => ((MenuViewModel)Shell.Current.BindingContext).NavigateToProfileViewCommand.Execute(null));
            var screen = await Phone.Shows("page ProfileView");
            // The dump lists children on new lines, indented by two spaces.
            Assert.Contains("SfAvatarView [avatarView]\n  button \"Edit\"\n", screen);
            Assert.DoesNotContain("\"E-Mail\"", screen);

            Phone.Do("tap Edit");
            // The details show only on the second tap.
            Phone.Do("tap Edit");

            await Phone.Shows("button \"Done\"\n  \"E-Mail\"");

            var about = ViewPart<AboutViewModel>.Show(() => new AboutViewModel());
            // Restored in finally, so later tests have internet even if the tap throws.
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                about.Tap(vm => vm.Pages[Text.GetText("GUI.About.TermsOfUseTitle")]);
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
            // The only alert is the generic connection error.
            Assert.Equal(new[] { Text.GetText("Notification.ConnectionError.Generic.Title") }, about.Alerts);
        }

        [Fact]
        public async Task TheDataLogShowsEachConnectedSideAndLocateFollowsTheSignalStrengthOfEach()
        {
            using var pair = new LiveModelTests.Pair("7C:A1:5D:00:56:01", "7C:A1:5D:00:56:02");
            AppTests.Launch();
            await ConnectLivePair(pair);
            var settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            // The serials are stored only after connecting, and the data log's serial text starts
            // with one.
            await LiveModelTests.WaitUntil(() => !string.IsNullOrEmpty(settings.SerialLeftSide) && !string.IsNullOrEmpty(settings.SerialRightSide), 40);

            var dataLog = ViewPart<SoundProcessorInfoViewModel>.Show(() => new SoundProcessorInfoViewModel());
            Assert.True(dataLog.ViewModel.IsBilateral);
            Assert.Equal("Baha6", dataLog.ViewModel.SideSecond.Model);
            // SideSecond is the right side; its serial is followed by a line break.
            Assert.StartsWith(settings.SerialRightSide + "\n", dataLog.ViewModel.SideSecond.SerialNumber);

            var locate = ViewPart<LocateDevicesViewModel>.Show(() => new LocateDevicesViewModel());
            var level = locate.ViewModel.LevelViewModel;
            Assert.True(level.IsBilateral);
            // Both sides must first read above 50; then only the left drops, to -85, and must fall
            // below 50.
            await LiveModelTests.WaitUntil(() => level.RssiLevelLeft > 50 && level.RssiLevelRight > 50, 20);
            pair.Left.Rssi = -85;
            await LiveModelTests.WaitUntil(() => level.RssiLevelLeft < 50, 20);
            locate.Tap(vm => vm.CloseCommand);
            // Closing is a modal back and nothing else.
            Assert.Equal(new[] { "modal back" }, locate.Visited);
        }

        /// <summary>
        /// The app finds, bonds and connects the simulated pair, as guided connect does (see AppTests' live test).
        /// </summary>
        private static async Task<IConnectionService> ConnectLivePair(LiveModelTests.Pair pair)
        {
            // Set so that Pair.Dispose stops this manager.
            pair.Connection = Singleton.Get<IConnectionManager>().Result;
            Mvx.IoCProvider.Resolve<ISettingsService>().RecipientCountry = "DK";
            var detection = Mvx.IoCProvider.Resolve<IDetectionService>();
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            AppTests.OnMainThread(() =>
            {
                // Demo mode is turned off before scanning, so the live instruments are found.
                connectionService.SetDemoMode(false);
                detection.StartScanning();
            });
            // Each call re-reads the detected list, which changes while scanning runs.
            Func<IDetectInfo> left = () => detection.DetectedSoundProcessors.FirstOrDefault(d => d.Guid == DroidBLE.Uuid(pair.Left));
            Func<IDetectInfo> right = () => detection.DetectedSoundProcessors.FirstOrDefault(d => d.Guid == DroidBLE.Uuid(pair.Right));
            await LiveModelTests.WaitUntil(() => left() != null && right() != null, 20);
            // Scanning stops before bonding starts.
            await detection.StopScanning();
            await detection.CreateBond(left(), right());
            AppTests.OnMainThread(() =>
            {
                // The trusted bond procedure starts in the same main-thread step, before
                // connecting.
                Mvx.IoCProvider.Resolve<ITrustedBondService>().StartProcedure();
                connectionService.Connect(left(), right());
            });
            // All is true on an empty set, so the wait ends at once if no device is listed yet.
            await LiveModelTests.WaitUntil(() => connectionService.Devices.Values.All(d => d.State == SoundProcessorState.Connected), 60);
            return connectionService;
        }
    }
}
