using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using Model;
using Newtonsoft.Json;
using Xunit;
using static SmartApp.Tests.Model.LiveModelTests;

namespace SmartApp.Tests.Model
{
    public class FirmwareUpdateTests
    {
        private const string FirmwareRevision = "CyveZo.App.HI.DevInfo.DevInfoFWRevision";
        private const int StartDfuHandle = 88; // GNStartDFU in the Palpatine6 description

        /// <summary>The firmware of the update bundle SmartApp.Core embeds.</summary>
        private static FirmwareUpdateData BundledFirmware()
        {
            // The package JSON is the first archive entry whose name starts with "Baha"; First
            // throws if there is none.
            using var bundle = new ZipArchive(System.Reflection.Assembly.Load("SmartApp.Core").GetManifestResourceStream("SmartApp.Core.Resources.RfuBundle.zip"));
            using var reader = new StreamReader(bundle.Entries.First(e => e.Name.StartsWith("Baha")).Open());
            return JsonConvert.DeserializeObject<FirmwareUpdatePackageData>(reader.ReadToEnd()).FirmwareData;
        }

        /// <summary>The app drives the update from its main thread, as the hearing-instrument layer expects.</summary>
        private static Task FromMainThread(Func<Task> update)
        {
            var started = new TaskCompletionSource<Task>();
            // The update is started on the main looper; the started task is handed back.
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => started.SetResult(update()));
            // Unwrap lets the caller await the update itself and receive its failure as its own
            // exception.
            return started.Task.Unwrap();
        }

        [Fact]
        public async Task TheUpdateGoesThroughItsPhasesAndTheInstrumentComesBackWithTheNewFirmware()
        {
            using var pair = new Pair("7C:A1:5D:00:26:01", "7C:A1:5D:00:26:02");
            var (system, _) = await Discover(pair);
            var manager = new FirmwareUpdateManager();
            var phases = new List<FirmwareUpdateManagerFirmwareUpdatePhase>();
            manager.FirmwareUpdateProgressChanged += progress => phases.Add(progress.Phase);
            var completed = false;
            manager.FirmwareUpdateCompleted += (sender, e) => completed = true;

            await FromMainThread(() => manager.ApplyFirmwareUpdateAsync(system.HILeft.Info.HIID, BundledFirmware()));

            // Progress is reported many times per phase, so only the order in which each phase
            // first appears is checked.
            Assert.Equal(new[]
            {
                FirmwareUpdateManagerFirmwareUpdatePhase.Initialising, FirmwareUpdateManagerFirmwareUpdatePhase.SwitchingToDFUMode,
                FirmwareUpdateManagerFirmwareUpdatePhase.WritingCertificate, FirmwareUpdateManagerFirmwareUpdatePhase.WritingChunks,
                FirmwareUpdateManagerFirmwareUpdatePhase.CompletingUpdate, FirmwareUpdateManagerFirmwareUpdatePhase.SwitchingToNormalMode,
                FirmwareUpdateManagerFirmwareUpdatePhase.PostInstallationReboot, FirmwareUpdateManagerFirmwareUpdatePhase.Idle
            }, phases.Distinct());
            Assert.Equal(FirmwareUpdateGlobals.ProgressMax, manager.FirmwareUpdateProgress.PercentageCompleted);
            Assert.True(completed);
            Assert.Equal(FirmwareUpdateManagerFirmwareUpdateIdleStatus.Ok, manager.FirmwareUpdateIdleStatus);
            Assert.Equal("1.5.0", system.HILeft.Info.FirmwareRevision);
            // The new revision must show both in the model and in the value the instrument holds.
            Assert.Equal("1.5.0", Encoding.UTF8.GetString(pair.Left.Value(FirmwareRevision)));
        }

        [Fact]
        public async Task APackageForAnotherModelOrAnotherMajorFirmwareIsRefusedBeforeAnythingIsSent()
        {
            using var pair = new Pair("7C:A1:5D:00:26:03", "7C:A1:5D:00:26:04");
            var (system, _) = await Discover(pair);
            var manager = new FirmwareUpdateManager();
            // Each call reads a fresh package, so the two edits below do not affect each other.
            var otherModel = BundledFirmware();
            otherModel.AlgoPlatform = AlgoPackage.DKII;
            var olderFirmware = BundledFirmware();
            // A major version that differs from the bundled one.
            olderFirmware.FirmwareVersion = "0.9.0";
            var reported = 0;
            manager.FirmwareUpdateProgressChanged += progress => reported++;

            foreach (var package in new[] { otherModel, olderFirmware })
            {
                // Both packages are already rejected by CanApplyFirmwareUpdate, which returns a
                // non-null result for them.
                Assert.NotNull(manager.CanApplyFirmwareUpdate(system.HILeft, package));
                var refused = await Assert.ThrowsAsync<FirmwareUpdateException>(() => FromMainThread(() => manager.ApplyFirmwareUpdateAsync(system.HILeft.Info.HIID, package)));
                Assert.Equal(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedWrongRFUPackage, refused.IdleStatus);
            }
            // No progress was reported, and no command went to the start-DFU handle, so the
            // refusal came before anything was sent.
            Assert.Equal(0, reported);
            Assert.DoesNotContain(pair.Left.Commands, command => command[0] == 1 && command[1] == StartDfuHandle);
        }

        [Fact]
        public async Task AnInstrumentLostDuringTheTransferIsToBeRecoveredAndASecondRunCompletesTheUpdate()
        {
            using var pair = new Pair("7C:A1:5D:00:26:05", "7C:A1:5D:00:26:06");
            var (system, _) = await Discover(pair);
            var manager = new FirmwareUpdateManager();
            FirmwareUpdateRecoveryInfo? recovery = null;
            manager.FirmwareUpdateRecoveryRequired += info => recovery = info;
            // The instrument drops after five chunks, so the failure has to land in the
            // WritingChunks phase.
            pair.Left.DropAfterChunks = 5;

            var lost = await Assert.ThrowsAsync<FirmwareUpdateException>(() => FromMainThread(() => manager.ApplyFirmwareUpdateAsync(system.HILeft.Info.HIID, BundledFirmware())));

            Assert.Equal(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected, lost.IdleStatus);
            Assert.Equal(FirmwareUpdateManagerFirmwareUpdatePhase.WritingChunks, lost.FailedWithProgress.Phase);
            Assert.Equal(new FirmwareUpdateRecoveryInfo(HearingInstrumentSide.Left, true, true), recovery);
            Assert.Equal(FirmwareUpdateManagerState.AwaitingRecovery, manager.FirmwareUpdateManagerState);
            // After the drop the instrument is found still in DFU mode, which is the state
            // recovery works from.
            Assert.Equal(FirmwareUpdateManagerHIMode.HIFoundInDFUMode, await manager.GetFirmwareUpdateRecoveryHIModeAsync(false));

            // A second run started while awaiting recovery completes the update, then returns the
            // manager to Idle and clears the recovery info.
            await FromMainThread(() => manager.ApplyFirmwareUpdateAsync(system.HILeft.Info.HIID, BundledFirmware()));

            Assert.Equal(FirmwareUpdateManagerState.Idle, manager.FirmwareUpdateManagerState);
            Assert.Null(manager.GetFirmwareUpdateRecoveryInfo());
            Assert.Equal("1.5.0", system.HILeft.Info.FirmwareRevision);
        }
    }
}
