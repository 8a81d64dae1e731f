using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using SmartApp.Core.Services.Connection;
using SmartApp.Tests.Model;
using Xunit;

namespace SmartApp.Tests.Views
{
    public class ConnectTests
    {
        /// <summary>
        /// A new user with the simulated pair in range (as the host's `pair` has it) gets started: guided connect lists the
        /// pair, and continuing with it pairs both, makes the trusted bond and connects them; home shows their programs.
        /// </summary>
        [Fact]
        public async Task GuidedConnectPairsTheSimulatedPairBondsItAndHomeShowsItsPrograms()
        {
            using var pair = new LiveModelTests.Pair("7C:A1:5D:00:46:01", "7C:A1:5D:00:46:02");
            pair.Right.Change("CyveZo.App.HI.GN.GNOwnID", new byte[] { 0x11, 0x22, 0x33, 0x44 });
            pair.Right.Change("CyveZo.App.HI.GN.GNOtherID", new byte[] { 0xAA, 0xBB, 0xCC, 0xDD });
            Phone.Start();
            await Phone.Shows("page TermsAgreementView");
            pair.Connection = await Singleton.Get<IConnectionManager>();
            Phone.Do("tap Agree");
            await Phone.Shows("button \"Get started\"\n");
            Phone.Do("tap Get started");
            await Phone.Shows("page PrivacyView");
            Phone.Do("toggle DontSendDiagnostics");
            Phone.Do("tap Submit");
            await Phone.Shows("\"HI P6 Left\" [patientName]", 30);
            Phone.Do("tap listView 1");
            Phone.Do("tap Continue");

            var home = await Phone.Shows("page HomeView", 60);
            Assert.Contains("- Everyday (selected)", home);
            Assert.Contains("- Outdoor", home);
            Assert.Contains("\"Connected\"", home);
            Assert.True(pair.Left.Bonded && pair.Right.Bonded);
            Assert.Equal(TrustedBondStage.Established, Mvx.IoCProvider.Resolve<ITrustedBondService>().CurrentStage);
        }
    }
}
