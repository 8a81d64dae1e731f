using System.Text;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Tests.Model;
using Xamarin.Forms;
using Xunit;

namespace SmartApp.Tests.Views
{
    /// <summary>
    /// The two tests connect pairs at different addresses.
    /// </summary>
    public class ConnectTests
    {
        private const string Battery = "CyveZo.App.HI.GN.GNBatteryLevel";
        private const string FirmwareRevision = "CyveZo.App.HI.DevInfo.DevInfoFWRevision";

        /// <summary>
        /// The simulated pair in range and the recipient in Denmark, as the host's `pair country=DK` has it (the right one
        /// tells its side and names the left as its partner), and a fresh install that a new user gets started, choosing
        /// not to send diagnostics (AppCenter goes off): guided connect lists the pair, and continuing with it pairs both,
        /// makes the trusted bond and connects them; home shows their programs.
        /// </summary>
        private static async Task<(LiveModelTests.Pair Pair, string Home)> ConnectThePair(string left, string right)
        {
            var pair = new LiveModelTests.Pair(left, right);
            pair.Right.Change("CyveZo.App.HI.GN.GNOwnID", new byte[] { 0x11, 0x22, 0x33, 0x44 });
            pair.Right.Change("CyveZo.App.HI.GN.GNOtherID", new byte[] { 0xAA, 0xBB, 0xCC, 0xDD });
            // Analytics is switched on first, so the privacy choice below is what turns it off.
            // Otherwise the empty tracked output would prove nothing.
            await Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(true);
            Phone.Start();
            // The firmware update test relies on this country being DK, since the menu offers the
            // update only in the countries its bundle names.
            Mvx.IoCProvider.Resolve<ISettingsService>().RecipientCountry = "DK";
            await Phone.Shows("page TermsAgreementView");
            // Awaited before tapping through, so the simulated pair is bound to the app's
            // connection manager before guided connect looks for it.
            pair.Connection = await Singleton.Get<IConnectionManager>();
            Phone.Do("tap Agree");
            await Phone.Shows("button \"Get started\"\n");
            Phone.Do("tap Get started");
            await Phone.Shows("page PrivacyView");
            Phone.Do("toggle DontSendDiagnostics");
            Phone.Do("tap Submit");
            Assert.False(Mvx.IoCProvider.Resolve<ISettingsService>().UserHasSelectedSendAnalytics);
            Assert.Equal("", MenuTests.TrackedEvents(() => Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GuidedConnectView")));
            // Listing the found pair can take up to 30 seconds.
            await Phone.Shows("\"HI P6 Left\" [patientName]", 30);
            Phone.Do("tap listView 1");
            Phone.Do("tap Continue");
            // Pairing, bonding and connecting both sides may take up to 60 seconds before Home
            // appears.
            return (pair, await Phone.Shows("page HomeView", 60));
        }

        [Fact]
        public async Task GuidedConnectPairsTheSimulatedPairBondsItAndHomeShowsItsPrograms()
        {
            var (pair, home) = await ConnectThePair("7C:A1:5D:00:66:01", "7C:A1:5D:00:66:02");
            // Disposing ends the simulated pair even when an assertion fails.
            using (pair)
            {
                Assert.Contains("- Everyday (selected)", home);
                Assert.Contains("- Outdoor", home);
                Assert.Contains("\"Connected\"", home);
                Assert.True(pair.Left.Bonded && pair.Right.Bonded);
                Assert.Equal(TrustedBondStage.Established, Mvx.IoCProvider.Resolve<ITrustedBondService>().CurrentStage);

                // Started again, the app restores the pair it stored, and home shows both sides connected.
                Phone.Start(freshInstall: false);
                // The restarted app resolves its connection manager anew, and the pair is bound to
                // that one.
                pair.Connection = await Singleton.Get<IConnectionManager>();
                Assert.Contains("\"Connected\"", await Phone.Shows("[expandCollapseButton]", 30));
            }
        }

        /// <summary>
        /// The menu offers the update (in Denmark, one of the countries its bundle names); it is refused on a
        /// low battery, else performed with its progress up to completion, and the instrument then runs 1.5.0.
        /// </summary>
        [Fact]
        public async Task TheMenuUpdatesTheFirmwareWhichALowBatteryRefuses()
        {
            var (pair, _) = await ConnectThePair("7C:A1:5D:00:66:03", "7C:A1:5D:00:66:04");
            using (pair)
            {
                Phone.Do("tap hamburger_menu_empty");
                await Phone.Shows("- Firmware update");
                Phone.Do("tap Firmware update");
                await Phone.Shows("page RFUUpdateStartView");
                Phone.Do("tap Start update");
                await Phone.Shows("page RFUUpdateConfirmView");

                pair.Left.Change(Battery, new byte[] { 2 });
                pair.Right.Change(Battery, new byte[] { 2 });
                // Only the left side is checked, but both are set alike. Waiting on the app's
                // reading rather than the simulator's value makes the tap below meet the Low
                // state.
                await LiveModelTests.WaitUntil(() => Mvx.IoCProvider.Resolve<IConnectionService>().Devices[Side.Left].BatteryLevel == BatteryLevel.Low, 20);
                // The count taken before the tap indexes the alert that the tap adds.
                var alerts = Page.Alerts.Count;
                Phone.Do("tap Update");
                Assert.Equal("Battery low", Page.Alerts[alerts].Title);
                await Phone.Shows("page RFUUpdateConfirmView");

                pair.Left.Change(Battery, new byte[] { 0x5A });
                pair.Right.Change(Battery, new byte[] { 0x5A });
                await LiveModelTests.WaitUntil(() => Mvx.IoCProvider.Resolve<IConnectionService>().Devices[Side.Left].BatteryLevel == BatteryLevel.Full, 20);
                Phone.Do("tap Update");
                // Progress must appear before completion.
                await Phone.Shows("% completed");
                // The whole update may take up to 120 seconds.
                await Phone.Shows("\"Update complete\"", 120);
                // The version is read from the simulated instrument, not from the app's screen.
                Assert.Equal("1.5.0", Encoding.UTF8.GetString(pair.Left.Value(FirmwareRevision)));
                Phone.Do("tap Done");
                await Phone.Shows("page HomeView");
            }
        }
    }
}
