using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Tests.App;
using SmartApp.Tests.BLE;
using SmartApp.Tests.Model;

namespace SmartApp.Tests.ViewModels
{
    /// <summary>The firmware update's test goes through the screen (Views/ConnectTests); the menu's tests connect the pair here.</summary>
    public class FirmwareUpdateScreensTests
    {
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
    }
}
