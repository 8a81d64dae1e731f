using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using MvvmCross.Localization;
using Newtonsoft.Json.Linq;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Tests.App;
using SmartApp.Tests.BLE;
using SmartApp.Tests.Model;
using SmartApp.ViewModel.FlyoutMenu;
using SmartApp.ViewModel.InApp;
using SmartApp.ViewModel.InApp.Home;
using Xunit;

namespace SmartApp.Tests.ViewModels
{
    public class FirmwareUpdateScreensTests
    {
        private const string BatteryLevel = "CyveZo.App.HI.GN.GNBatteryLevel";
        private const string FirmwareRevision = "CyveZo.App.HI.DevInfo.DevInfoFWRevision";

        /// <summary>
        /// The app finds, bonds and connects the simulated pair, as guided connect does (see AppTests' live test).
        /// </summary>
        internal static async Task<IConnectionService> ConnectLivePair(LiveModelTests.Pair pair)
        {
            pair.Connection = Singleton.Get<IConnectionManager>().Result;
            Mvx.IoCProvider.Resolve<ISettingsService>().RecipientCountry = "DK";
            var detection = Mvx.IoCProvider.Resolve<IDetectionService>();
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            AppTests.OnMainThread(() =>
            {
                connectionService.SetDemoMode(false);
                detection.StartScanning();
            });
            Func<IDetectInfo> left = () => detection.DetectedSoundProcessors.FirstOrDefault(d => d.Guid == DroidBLE.Uuid(pair.Left));
            Func<IDetectInfo> right = () => detection.DetectedSoundProcessors.FirstOrDefault(d => d.Guid == DroidBLE.Uuid(pair.Right));
            await LiveModelTests.WaitUntil(() => left() != null && right() != null, 20);
            await detection.StopScanning();
            await detection.CreateBond(left(), right());
            AppTests.OnMainThread(() =>
            {
                Mvx.IoCProvider.Resolve<ITrustedBondService>().StartProcedure();
                connectionService.Connect(left(), right());
            });
            await LiveModelTests.WaitUntil(() => connectionService.Devices.Values.All(d => d.State == SoundProcessorState.Connected), 60);
            return connectionService;
        }

        private static Side SideOf(ShellUri route) => Enum.Parse<Side>(JObject.Parse(route.Payload)["side"].ToString());

        [Fact]
        public async Task TheMenuOffersTheUpdateWhichIsRefusedOnALowBatteryElsePerformedWithItsProgressUpToCompletion()
        {
            using var pair = new LiveModelTests.Pair("7C:A1:5D:00:46:01", "7C:A1:5D:00:46:02");
            // Only the left side needs the update: the simulated pair shares one HIID, by which the update finds its instrument.
            pair.Right.Change(FirmwareRevision, System.Text.Encoding.UTF8.GetBytes("1.5.0"));
            Screens.Launch();
            var menu = ViewPart<MenuViewModel>.Show(() => new MenuViewModel());
            var connectionService = await ConnectLivePair(pair);

            // The home screen appears, once the left side has told its firmware, and has the menu's badge set up.
            await LiveModelTests.WaitUntil(() => connectionService.IsFirmwareUpdateAvailable(Side.Left), 20);
            AppTests.OnMainThread(() => HomeViewModel.Instance.SetupRfuBadgeIcons());
            var text = new MvxLanguageBinder("General", "Common");
            await LiveModelTests.WaitUntil(() => menu.ViewModel.FlyoutItems.First().Any(i => i.Name == text.GetText("RFU.Menu.Title")), 10);
            var item = menu.ViewModel.FlyoutItems.First().Single();
            Assert.Equal("1", item.BadgeCount);
            menu.Tap(vm => item.PageNavigationCommand);
            await menu.WaitForVisit("RFUUpdateStartView");
            var side = SideOf(menu.Routes.Last());
            Assert.Equal(Side.Left, side);

            var start = ViewPart<RFUUpdateStartViewModel>.Show(() => new RFUUpdateStartViewModel(side));
            start.Tap(vm => vm.StartUpgradeCommand);
            await start.WaitForVisit("RFUUpdateConfirmView");
            var confirm = ViewPart<RFUUpdateConfirmViewModel>.Show(() => new RFUUpdateConfirmViewModel(SideOf(start.Routes.Last())));

            pair.Left.Change(BatteryLevel, new byte[] { 2 });
            await LiveModelTests.WaitUntil(() => connectionService.Devices[side].BatteryLevel == Core.BatteryLevel.Low, 20);
            confirm.Tap(vm => vm.ConfirmUpgradeCommand);
            Assert.Equal(new[] { text.GetText("RFU.ConfirmUpdate.BatteryWarningTitle") }, confirm.Alerts);
            Assert.Empty(confirm.Visited);

            // AppShell pushes the progress view, which makes its view model, before the update goes on.
            var percentages = new List<int>();
            RFUUpdateProgressViewModel shown = null;
            var navigate = confirm.ViewModel.NavigationRequested;
            confirm.ViewModel.NavigationRequested = (uri, animate) =>
            {
                shown = new RFUUpdateProgressViewModel(SideOf(uri));
                shown.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(RFUUpdateProgressViewModel.PercentComplete))
                    {
                        percentages.Add(shown.PercentComplete);
                    }
                };
                return navigate(uri, animate);
            };
            pair.Left.Change(BatteryLevel, new byte[] { 0x5A });
            await LiveModelTests.WaitUntil(() => connectionService.Devices[side].BatteryLevel == Core.BatteryLevel.Full, 20);
            confirm.Tap(vm => vm.ConfirmUpgradeCommand);
            await confirm.WaitForVisit("RFUUpdateProgressView");
            var progress = ViewPart<RFUUpdateProgressViewModel>.Show(() => shown);

            Assert.False(progress.ViewModel.CloseCommand.CanExecute(null));
            await LiveModelTests.WaitUntil(() => progress.ViewModel.FirmwareUpgradeCompleted, 120);
            Assert.False(progress.ViewModel.FirmwareUpgradeFailed);
            Assert.Equal(100, percentages.Max());
            Assert.Equal("1.5.0", System.Text.Encoding.UTF8.GetString(pair.Left.Value(FirmwareRevision)));
            progress.Tap(vm => vm.CloseCommand);
            Assert.Equal(new[] { "root" }, progress.Visited);
        }
    }
}
