using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using Xamarin.Forms;
using Xunit;

namespace SmartApp.Tests.Views
{
    public class MenuTests
    {
        /// <summary>A fresh install in demo mode, on Home, with the flyout open; then a tap on the menu's item.</summary>
        private static async Task<string> OpenFromMenu(string item, string page)
        {
            await Phone.StartDemo();
            Phone.Do("tap hamburger_menu_empty");
            var menu = await Phone.Shows("flyout");
            Assert.Contains($"- {item}\n", menu);
            Phone.Do($"tap {item}");
            return await Phone.Shows($"page {page}");
        }

        [Fact]
        public async Task AudibleSignalsListsTheProgramsAndTheFixedSignalsAndTheOneTappedSoundsOnTheSoundProcessor()
        {
            var screen = await OpenFromMenu("Audible signals", "SimulateSignalsView");
            Assert.Contains("- Program 1 selected\n", screen);
            foreach (var signal in new[] { "Volume change", "Volume limit reached", "Low battery", "Sound processor on", "Streaming on", "Flight mode" })
            {
                Assert.Contains($"- {signal}\n", screen);
            }
            var melodies = new List<HearingInstrumentMelody>();
            // Subscribed before the tap, so the melody change cannot be missed. Every melody set
            // on the left instrument is recorded.
            var left = (await Singleton.Get<IHearingModel>()).CurrentHearingSystem.HILeft;
            left.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IHearingInstrument.Melody))
                {
                    melodies.Add(left.Melody);
                }
            };

            Phone.Do("tap Low battery");

            await Phone.Shows("- Low battery (selected)");
            // The screen shows the selection before the melody reaches the instrument, hence the
            // wait.
            await LiveModelTests.WaitUntil(() => melodies.Contains(HearingInstrumentMelody.LowBatteryWarning), 20);
        }

        [Fact]
        public async Task TheDataLogShowsTheDetailsAndProgramUsageOfBothSoundProcessors()
        {
            var screen = await OpenFromMenu("Data log", "SoundProcessorInfoView");

            // One serial number per sound processor.
            Assert.Contains("\"Serial number\"\n  \"1600800000 NA (NA)\"", screen);
            Assert.Contains("\"Serial number\"\n  \"1600800001 NA (NA)\"", screen);
            Assert.Contains("\"Total time on\"\n  \"48600 h\"", screen);
            Assert.Contains("\"Program usage\"", screen);
            Assert.Contains("- 36000 h", screen);
        }

        [Fact]
        public async Task FindMySoundProcessorShowsTheSignalStrengthAndItsMapTheMostRecentLocation()
        {
            var screen = await OpenFromMenu("Find my sound processor", "LocateDevicesView");
            Assert.Contains("\"Getting closer\"", screen);
            Assert.Contains("\"Getting farther away\"", screen);

            Phone.Do("tap map_pin_blk");

            screen = await Phone.Shows("page LocateDeviceOnMapView");
            Assert.Contains("\"Most recent location\"", screen);
            Assert.Contains("CustomMap [customMap]", screen);
        }

        [Fact]
        public async Task AboutOpensTheAppsAttributionAndRegulatoryPagesEachWithItsText()
        {
            var screen = await OpenFromMenu("About", "AboutView");
            Assert.Contains("- Regulatory information\n", screen);

            Phone.Do("tap About the app");
            Assert.Contains("web [webView] \"About the app", await Phone.Shows("page AboutAppView"));
            Phone.Do("back");
            await Phone.Shows("page AboutView");
            Phone.Do("tap Third-party software");
            Assert.Contains("web [webView] \"Third-party software", await Phone.Shows("page AttributionView"));
            Phone.Do("back");
            await Phone.Shows("page AboutView");
            Phone.Do("tap Regulatory information");
            screen = await Phone.Shows("page RegulatoryView");
            Assert.Contains("\"Regulatory information\"", screen);
            Assert.Contains("\"Made in Sweden\"", screen);

            // The terms of use are a PDF document downloaded from Link.TermsOfUse, a host this machine cannot reach.
            Phone.Do("back");
            await Phone.Shows("page AboutView");
            var alerts = Page.Alerts.Count;
            Phone.Do("tap Terms of use");
            // The download fails asynchronously, so the test waits for the alert instead of
            // checking right after the tap.
            await LiveModelTests.WaitUntil(() => Page.Alerts.Count > alerts, 20);
            Assert.Equal("No connection", Page.Alerts[alerts].Title);
        }

        [Fact]
        public async Task SendingDiagnosticsIsKeptOverARestartAndSwitchesAppCenterAndTheTracker()
        {
            await OpenFromMenu("About", "AboutView");
            // Off to match the checked "Do not send", so that nothing is written until the choice
            // switches it on.
            await Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(false);
            Phone.Do("tap Diagnostics and usage");
            var screen = await Phone.Shows("page AnalyticsView");
            Assert.Contains("radio \"Do not send\" [DontSendDiagnostics] checked", screen);
            Assert.Equal("", TrackedEvents(() => Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu")));

            Phone.Do("tap SendDiagnostics");

            await Phone.Shows("radio \"Send diagnostics and usage data\" [SendDiagnostics] checked");
            // Only after choosing to send does a tracked event appear in the output.
            Assert.Contains("[AppCenter.Analytics] Menu", TrackedEvents(() => Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu")));
            Assert.False(Mvx.IoCProvider.Resolve<ITrackingService>().DisableTracking);
            // A relaunch without a fresh install keeps the stored settings; the choice must
            // survive it.
            AppTests.Launch(freshInstall: false);
            Assert.True(Mvx.IoCProvider.Resolve<ISettingsService>().UserHasSelectedSendAnalytics);
        }

        [Fact]
        public async Task OnlineSupportOpensItsLinksInTheBrowserAndContactUsWritesAMail()
        {
            var screen = await OpenFromMenu("Online support", "OnlineSupportView");

            foreach (var link in new[] { "https://smartapp.example/support", "https://smartapp.example/support/android", "https://smartapp.example/compatibility" })
            {
                Assert.Contains($"\"{link}\" (tap)", screen);
                Phone.Do($"tap {link}");
                await Phone.Shows($"opened {link}\n");
            }
            Phone.Do("tap support@smartapp.example");

            await Phone.Shows("opened mailto:support@smartapp.example?subject=");
        }

        /// <summary>What AppCenter Analytics writes while the action runs: the events it tracks.</summary>
        internal static string TrackedEvents(Action action)
        {
            var error = Console.Error;
            var written = new StringWriter();
            Console.SetError(written);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a throwing action cannot leave standard error redirected
                // for later tests.
                Console.SetError(error);
            }
            return written.ToString();
        }
    }
}
