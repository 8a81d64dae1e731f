using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core.Services.Connection;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using SmartApp.ViewModel;
using SmartApp.ViewModel.Enumerations;
using SmartApp.ViewModel.Messages;
using Xunit;

namespace SmartApp.Tests.ViewModels
{
    public class GuidedConnectTests
    {
        /// <summary>
        /// A new user leaves demo mode for guided connect (as the welcome screen does): the screen asks to restart the sound
        /// processors and shows the pairing list (SPPairScreen, which makes its DetectViewModel); the pair is listed as one
        /// row, and pairing it bonds both through the trusted bond, connects them and goes home.
        /// </summary>
        [Fact]
        public async Task GuidedConnectListsThePairBondsItThroughTheTrustedBondAndGoesHome()
        {
            using var pair = new LiveModelTests.Pair("7C:A1:5D:00:46:01", "7C:A1:5D:00:46:02");
            pair.Right.Change("CyveZo.App.HI.GN.GNOwnID", new byte[] { 0x11, 0x22, 0x33, 0x44 });
            pair.Right.Change("CyveZo.App.HI.GN.GNOtherID", new byte[] { 0xAA, 0xBB, 0xCC, 0xDD });
            Screens.Launch();
            pair.Connection = await Singleton.Get<IConnectionManager>();
            var statuses = new List<GuidedConnectStatusType>();
            DetectViewModel detect = null;
            AppTests.OnMainThread(() =>
            {
                Mvx.IoCProvider.Resolve<IConnectionService>().SetDemoMode(false);
                Mvx.IoCProvider.Resolve<IMvxMessenger>().SubscribeOnMainThread<GuidedConnectStatusMessage>(message =>
                {
                    statuses.Add(message.GuidedConnectStatus);
                    if (message.GuidedConnectStatus == GuidedConnectStatusType.SoundProcessorPairingAndroid)
                    {
                        detect = new DetectViewModel();
                        detect.Prepare();
                    }
                });
            });
            var view = ViewPart<GuidedConnectViewModel>.Show(() => new GuidedConnectViewModel());
            AppTests.OnMainThread(() => _ = view.ViewModel.InitViewModel());

            await LiveModelTests.WaitUntil(() => detect != null && detect.DetectedRows.Any(r => r.LeftDetectedItemWrapper != null && r.RightDetectedItemWrapper != null), 30);
            Task pairing = null;
            AppTests.OnMainThread(() =>
            {
                detect.SelectedRow = detect.DetectedRows.Single();
                pairing = detect.PairAndConnectToSelectedItem();
            });
            await pairing;
            await view.WaitForVisit("HomeView", 60);

            var expected = new[]
            {
                GuidedConnectStatusType.SoundProcessorPairingProgress, GuidedConnectStatusType.SoundProcessorNeedsRestartToDetectAndroid,
                GuidedConnectStatusType.SoundProcessorPairingAndroid, GuidedConnectStatusType.TrustedBondRequired,
                GuidedConnectStatusType.StartBondProcedure, GuidedConnectStatusType.SoundProcessorDetectSuccess,
                GuidedConnectStatusType.SoundProcessorConnectionSuccess,
            };
            AppTests.OnMainThread(() => Assert.Equal(expected, statuses.Distinct().Where(expected.Contains)));
            Assert.Equal(TrustedBondStage.Established, Mvx.IoCProvider.Resolve<ITrustedBondService>().CurrentStage);
            Assert.True(view.ViewModel.IsTBondLeftEstablished && view.ViewModel.IsTBondRightEstablished);
        }
    }
}
