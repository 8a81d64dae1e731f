using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using MvvmCross.Localization;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using SmartApp.ViewModel;
using SmartApp.ViewModel.FlyoutMenu;
using SmartApp.ViewModel.InApp;
using SmartApp.ViewModel.InApp.About;
using SmartApp.ViewModel.InApp.HearingTracker;
using SmartApp.ViewModel.InApp.LocateDevice;
using Xamarin.Essentials;
using Connectivity = Xamarin.Essentials.Connectivity;
using Xunit;

namespace SmartApp.Tests.ViewModels
{
    public class MenuTests
    {
        private static readonly MvxLanguageBinder Text = new MvxLanguageBinder("General", "Common");

        [Fact]
        public async Task TheMenuAndTheAboutScreenGoWhereTheirItemsSayAndTheTermsOfUseNeedTheInternet()
        {
            Screens.Launch();
            var menu = ViewPart<MenuViewModel>.Show(() => new MenuViewModel());

            var items = menu.ViewModel.FlyoutItems.SelectMany(group => group).ToList();
            Assert.Equal(new[] { "GUI.BurgerMenu.Datalog", "GUI.BurgerMenu.Locate", "GUI.BurgerMenu.Signals", "GUI.BurgerMenu.OnlineSupport", "GUI.BurgerMenu.About" }
                .Select(Text.GetText), items.Select(item => item.Name));
            foreach (var item in items)
            {
                menu.Tap(vm => item.PageNavigationCommand);
            }
            menu.Tap(vm => vm.NavigateToProfileViewCommand);
            await menu.WaitForVisit("ProfileView");
            Assert.Equal(new[] { "SoundProcessorInfoView", "LocateDevicesView", "SimulateSignalsView", "OnlineSupportView", "AboutView", "ProfileView" }, menu.Visited);

            var about = ViewPart<AboutViewModel>.Show(() => new AboutViewModel());
            foreach (var page in new[] { "GUI.About.AboutAppTitle", "GUI.About.AttributionsTitle", "GUI.About.AnalyticsTitle", "GUI.About.RegulatoryTitle" })
            {
                about.Tap(vm => vm.Pages[Text.GetText(page)]);
            }
            await about.WaitForVisit("RegulatoryView");
            Assert.Equal(new[] { "AboutAppView", "AttributionView", "AnalyticsView", "RegulatoryView" }, about.Visited);

            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                about.Tap(vm => vm.Pages[Text.GetText("GUI.About.TermsOfUseTitle")]);
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
            Assert.Equal(new[] { Text.GetText("Notification.ConnectionError.Generic.Title") }, about.Alerts);
        }

        [Fact]
        public void OnlineSupportOpensItsLinksInTheBrowserAndContactUsWritesAMail()
        {
            Screens.Launch();
            var support = ViewPart<OnlineSupportViewModel>.Show(() => new OnlineSupportViewModel());

            var opened = new List<string>();
            foreach (var command in new[] { support.ViewModel.OpenBrowserOnlineSupportCommand, support.ViewModel.OpenBrowserCustomerServiceCommand, support.ViewModel.OpenBrowserCompatibilityCommand })
            {
                support.Tap(vm => command);
                opened.Add(Browser.LastOpened);
            }
            support.Tap(vm => vm.OpenContactUsCommand);

            Assert.Equal(new[] { "Link.OnlineSupport.Link", "Link.CustomerService.Android", "Link.Compatibility.Link" }.Select(Text.GetText), opened);
            var mail = Android.Content.Context.StartedActivities.Last();
            Assert.Equal("android.intent.action.VIEW", mail.Action);
            Assert.StartsWith("mailto:" + Text.GetText("ContactUs.Email") + "?subject=", mail.Data.ToString());
        }

        [Fact]
        public async Task TheSignalsScreenListsTheProgramsAndTheFixedSignalsAndPlaysTheOneTapped()
        {
            Screens.Launch();
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            AppTests.OnMainThread(() => connectionService.SetDemoMode(true));
            await connectionService.Connect(true);
            await LiveModelTests.WaitUntil(() => connectionService.Devices.Values.All(d => d.State == SoundProcessorState.Connected), 20);
            var melodies = new List<HearingInstrumentMelody>();
            var left = Singleton.Get<IHearingModel>().Result.CurrentHearingSystem.HILeft;
            left.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IHearingInstrument.Melody))
                {
                    melodies.Add(left.Melody);
                }
            };

            var signals = ViewPart<SimulateSignalsViewModel>.Show(() => new SimulateSignalsViewModel());
            var lowBattery = signals.ViewModel.MelodyList.Single(m => m.Melody == Melody.LowBatteryWarning);
            signals.Tap(vm => vm.ItemTappedCommand, lowBattery);

            Assert.Equal(Text.GetText("GUI.Signal.Program1"), signals.ViewModel.MelodyList.First().Name);
            Assert.Equal(6, signals.ViewModel.MelodyList.Count(m => m.Melody > Melody.Programmes4));
            await LiveModelTests.WaitUntil(() => melodies.Contains(HearingInstrumentMelody.LowBatteryWarning), 20);
            Assert.True(lowBattery.Selected);
        }

        [Fact]
        public async Task TheDataLogShowsEachConnectedSideAndLocateFollowsTheSignalStrengthOfEach()
        {
            using var pair = new LiveModelTests.Pair("7C:A1:5D:00:56:01", "7C:A1:5D:00:56:02");
            Screens.Launch();
            await FirmwareUpdateScreensTests.ConnectLivePair(pair);
            var settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            await LiveModelTests.WaitUntil(() => !string.IsNullOrEmpty(settings.SerialLeftSide) && !string.IsNullOrEmpty(settings.SerialRightSide), 40);

            var dataLog = ViewPart<SoundProcessorInfoViewModel>.Show(() => new SoundProcessorInfoViewModel());
            Assert.True(dataLog.ViewModel.IsBilateral);
            Assert.Equal("Baha6", dataLog.ViewModel.SideSecond.Model);
            Assert.StartsWith(settings.SerialRightSide + "\n", dataLog.ViewModel.SideSecond.SerialNumber);

            var locate = ViewPart<LocateDevicesViewModel>.Show(() => new LocateDevicesViewModel());
            var level = locate.ViewModel.LevelViewModel;
            Assert.True(level.IsBilateral);
            await LiveModelTests.WaitUntil(() => level.RssiLevelLeft > 50 && level.RssiLevelRight > 50, 20);
            pair.Left.Rssi = -85;
            await LiveModelTests.WaitUntil(() => level.RssiLevelLeft < 50, 20);
            locate.Tap(vm => vm.CloseCommand);
            Assert.Equal(new[] { "modal back" }, locate.Visited);
        }

        [Fact]
        public void TheAnalyticsChoiceIsKeptOverARestartAndSwitchesTheTrackers()
        {
            Screens.Launch();
            var analytics = ViewPart<AnalyticsViewModel>.Show(() => new AnalyticsViewModel());
            Assert.False(analytics.ViewModel.SendAnalyticsIsChecked);

            AppTests.OnMainThread(() => analytics.ViewModel.UserHasSelectedSendAnalytics = true);

            Assert.False(Mvx.IoCProvider.Resolve<ITrackingService>().DisableTracking);
            Screens.Launch(freshInstall: false);
            Assert.True(ViewPart<AnalyticsViewModel>.Show(() => new AnalyticsViewModel()).ViewModel.SendAnalyticsIsChecked);
        }
    }
}
