using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using Common;
using Common.Logging;
using CyveZo.App.BLE.Extensions;
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.App.Model.Managers.DFUScanningManager.Implementation;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace Model
{
    /// <summary>
    /// Updates the firmware of a hearing instrument of the hearing system: checks the package against the instrument,
    /// switches the instrument to DFU mode, finds it again in DFU mode, sends it the package and reboots it to normal mode,
    /// then waits for it to come back connected with the new firmware. An instrument lost while in DFU mode stays there:
    /// the recovery event says so, and a new run finds it in DFU mode and completes the update.
    ///
    /// DFU commands go to the DFU command interface as [operation, payload] and are answered on the notify interface with
    /// [operation | 80, status], status 0 being success, else an AuthException code:
    /// 01 certificate (SHA-256 of the image, then the firmware revision it brings), 02 chunk [offset (LE32), data],
    /// 03 complete (the instrument checks the image against the certificate), 04 reboot.
    /// </summary>
    public class FirmwareUpdateManager : IFirmwareUpdateManager
    {
        private const byte DfuCertificate = 0x01;
        private const byte DfuChunk = 0x02;
        private const byte DfuComplete = 0x03;
        private const byte DfuReboot = 0x04;
        private const byte DfuAnswer = 0x80;
        private const int ChunkSize = 128;
        private static readonly TimeSpan DfuScanTimeout = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(60);

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<FirmwareUpdateManager>();

        private FirmwareUpdateRecoveryInfo? recoveryInfo;
        private byte[] recoveryHiid;
        private IBLEDevice dfuDevice;
        private bool ongoing;

        public event FirmwareUpdateManagerStateChanged FirmwareUpdateManagerStateChanged;
        public event FirmwareUpdateRecoveryRequired FirmwareUpdateRecoveryRequired;
        public event FirmwareUpdateProgressChanged FirmwareUpdateProgressChanged;
        public event EventHandler FirmwareUpdateCompleted;

        public FirmwareUpdateManagerState FirmwareUpdateManagerState { get; private set; } = FirmwareUpdateManagerState.Initialising;
        public FirmwareUpdateProgress FirmwareUpdateProgress { get; private set; }
        public FirmwareUpdateManagerFirmwareUpdateIdleStatus FirmwareUpdateIdleStatus { get; private set; }

        public void SetupRecoveryInfoState()
        {
            // The state is set before the event so handlers see AwaitingRecovery.
            SetState(recoveryInfo.HasValue ? FirmwareUpdateManagerState.AwaitingRecovery : FirmwareUpdateManagerState.Idle);
            if (recoveryInfo.HasValue)
            {
                FirmwareUpdateRecoveryRequired?.Invoke(recoveryInfo.Value);
            }
        }

        public FirmwareUpdateRecoveryInfo? GetFirmwareUpdateRecoveryInfo()
        {
            return recoveryInfo;
        }

        public Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateRecoveryHIModeAsync(bool awaitConnectedStateInNormalMode = true)
        {
            // Without a recovered HIID nothing is scanned for.
            return recoveryHiid == null
                ? Task.FromResult(FirmwareUpdateManagerHIMode.HINotFound)
                : GetFirmwareUpdateHIModeAsync(recoveryHiid, awaitConnectedStateInNormalMode);
        }

        /// <summary>
        /// Connected, the instrument is in normal mode; else it is looked for in DFU mode, and then, if asked, awaited in normal mode.
        /// </summary>
        public async Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateHIModeAsync(byte[] hiid,
            bool awaitConnectedStateInNormalMode = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            var hearingInstrument = await FindHearingInstrument(hiid);
            if (hearingInstrument == null)
            {
                return FirmwareUpdateManagerHIMode.HINotFound;
            }
            if (hearingInstrument.State == HearingInstrumentState.Connected)
            {
                return FirmwareUpdateManagerHIMode.HIFoundInNormalMode;
            }

            if (await FindInDFUMode(hearingInstrument, cancellationToken))
            {
                return FirmwareUpdateManagerHIMode.HIFoundInDFUMode;
            }

            // The normal-mode wait starts only after the 20 s DFU scan failed, so this call may
            // take about 80 s.
            if (awaitConnectedStateInNormalMode && await WaitUntil(() => hearingInstrument.State == HearingInstrumentState.Connected, cancellationToken))
            {
                return FirmwareUpdateManagerHIMode.HIFoundInNormalMode;
            }
            // Connecting at the end tells an instrument still on its way back from one that is
            // absent.
            return hearingInstrument.State == HearingInstrumentState.Connecting
                ? FirmwareUpdateManagerHIMode.HIStillInConnectingMode
                : FirmwareUpdateManagerHIMode.HINotFound;
        }

        public void CancelFirmwareUpdateRecovery()
        {
            // Only the recovery is dropped; an update in progress is not affected.
            recoveryInfo = null;
            recoveryHiid = null;
            SetState(FirmwareUpdateManagerState.Idle);
        }

        public async Task ApplyFirmwareUpdateAsync(byte[] hiid, FirmwareUpdateData firmwareUpdateData, IProgress<FirmwareUpdateProgress> progressObserver = null, CancellationToken hiModeCancellationToken = default(CancellationToken))
        {
            // A second call is rejected before the try block, so the finally does not clear the
            // flag of the update already running.
            if (ongoing)
            {
                throw Failed(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedInvalidOperation);
            }
            var hearingInstrument = await FindHearingInstrument(hiid);
            // Argument and package checks happen before any state change. A failure here only sets
            // FirmwareUpdateIdleStatus.
            if (hearingInstrument == null || firmwareUpdateData == null)
            {
                throw Failed(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedWrongArgument);
            }
            var refused = CanApplyFirmwareUpdate(hearingInstrument, firmwareUpdateData);
            if (refused != null)
            {
                logger.Warn(refused, "ApplyFirmwareUpdateAsync: {0}", refused.Message);
                throw Failed(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedWrongRFUPackage);
            }

            ongoing = true;
            FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.NotIdle;
            SetState(FirmwareUpdateManagerState.ApplyingFirmwareUpdate);
            var connectionManager = await Singleton.Get<IConnectionManager>();
            var platformDeviceManager = await Singleton.Get<IHIPlatformDeviceManager>();
            IHIPlatform dfuPlatform = null;
            var criticalChangesMade = false;
            try
            {
                Report(progressObserver, FirmwareUpdateManagerFirmwareUpdatePhase.Initialising, FirmwareUpdateGlobals.ProgressMin);
                // Suspended for the whole run; the finally resumes it on every exit.
                connectionManager.SuspendConnectionManager();
                var mode = await GetFirmwareUpdateHIModeAsync(hiid, true, hiModeCancellationToken);
                if (mode == FirmwareUpdateManagerHIMode.HIFoundInNormalMode)
                {
                    Report(progressObserver, FirmwareUpdateManagerFirmwareUpdatePhase.SwitchingToDFUMode, 0.02);
                    var startDfu = await connectionManager.GetHIPlatformBindingForHI(hearingInstrument).HIPlatform.Get<GNStartDFU>();
                    try
                    {
                        await startDfu.StartDFUMode();
                    }
                    catch (BLEDeviceException e)
                    {
                        // The instrument restarts in DFU mode on the last step.
                        logger.Trace("ApplyFirmwareUpdateAsync: instrument restarting in DFU mode: {0}", e.Message);
                    }
                }
                // When the instrument was already found in DFU mode, dfuDevice was set by that
                // scan and no new scan is made. Otherwise it must appear in DFU mode within the 20
                // s scan.
                if (mode != FirmwareUpdateManagerHIMode.HIFoundInDFUMode && !await FindInDFUMode(hearingInstrument, hiModeCancellationToken))
                {
                    throw Failed(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHINotFoundInDFUMode);
                }

                await dfuDevice.Connect(-1, false, hiModeCancellationToken);
                dfuPlatform = await platformDeviceManager.Connect(dfuDevice, new List<Guid> { BLEConstants.DFUService }, hiModeCancellationToken);
                try
                {
                    await dfuPlatform.CreateTrustedBondForDFU();
                }
                catch (BLEDeviceException e)
                {
                    logger.Warn(e, "ApplyFirmwareUpdateAsync: no trusted bond in DFU mode");
                    throw Failed(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedTrustedBondEstablishment);
                }
                // Created after the bond and before the first command, so every Send below watches
                // the same disconnection.
                var lost = dfuDevice.WaitForState(BLEDeviceState.Disconnected);
                var command = await dfuPlatform.Get<PlatformCommand>();
                var notify = await dfuPlatform.Get<PlatformNotify>();
                var image = Convert.FromBase64String(firmwareUpdateData.Image);

                Report(progressObserver, FirmwareUpdateManagerFirmwareUpdatePhase.WritingCertificate, 0.05);
                // This is set before the certificate is sent, so a loss during the certificate
                // already counts as critical in the recovery info and the rollback flag.
                criticalChangesMade = true;
                await Send(command, notify, lost, new[] { DfuCertificate }.Concat(Convert.FromBase64String(firmwareUpdateData.Certificate)),
                    FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedCertificateError);

                for (var offset = 0; offset < image.Length; offset += ChunkSize)
                {
                    // Chunks span 5 % to 90 %. With 1000 bytes at offset 512 this reports 0.05 +
                    // 0.85 * 512 / 1000 = 0.4852.
                    Report(progressObserver, FirmwareUpdateManagerFirmwareUpdatePhase.WritingChunks, 0.05 + 0.85 * offset / image.Length);
                    // Message is [02, offset as 4 bytes, up to 128 image bytes]. For a 1000-byte
                    // image the last chunk starts at 896 and carries 104 bytes.
                    await Send(command, notify, lost, new[] { DfuChunk }.Concat(BitConverter.GetBytes(offset)).Concat(image.Skip(offset).Take(ChunkSize)),
                        FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedChunkError);
                }

                Report(progressObserver, FirmwareUpdateManagerFirmwareUpdatePhase.CompletingUpdate, 0.9);
                await Send(command, notify, lost, new[] { DfuComplete }, FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUpdateCompleteError);

                Report(progressObserver, FirmwareUpdateManagerFirmwareUpdatePhase.SwitchingToNormalMode, 0.95);
                await Send(command, notify, lost, new[] { DfuReboot }, FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedRebootError);
                // The DFU link is closed before the recovery info is cleared. Once the reboot is
                // acknowledged, the instrument is no longer expected in DFU mode. Nulling
                // dfuPlatform keeps the finally from disconnecting a second time.
                platformDeviceManager.Disconnect(dfuPlatform);
                await dfuDevice.Disconnect();
                dfuPlatform = null;
                dfuDevice = null;
                recoveryInfo = null;
                recoveryHiid = null;

                Report(progressObserver, FirmwareUpdateManagerFirmwareUpdatePhase.PostInstallationReboot, 0.97);
                // Resumed before the wait because the instrument has to reconnect in normal mode
                // for the wait to succeed.
                connectionManager.ResumeConnectionManager();
                // Success needs both a connection and the firmware revision of the package, within
                // 60 s.
                if (!await WaitUntil(() => hearingInstrument.State == HearingInstrumentState.Connected
                        && HearingInstrumentInfo.CDIVersionIsEqual(firmwareUpdateData.FirmwareVersion, hearingInstrument.Info.FirmwareRevision), hiModeCancellationToken))
                {
                    throw Failed(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedPostInstallationReboot);
                }

                Report(progressObserver, FirmwareUpdateManagerFirmwareUpdatePhase.Idle, FirmwareUpdateGlobals.ProgressMax);
                FirmwareUpdateIdleStatus = FirmwareUpdateManagerFirmwareUpdateIdleStatus.Ok;
                SetState(FirmwareUpdateManagerState.Idle);
                FirmwareUpdateCompleted?.Invoke(this, EventArgs.Empty);
            }
            catch (BLEDeviceException e) when (dfuPlatform != null)
            {
                logger.Warn(e, "ApplyFirmwareUpdateAsync: instrument lost in DFU mode");
                recoveryInfo = new FirmwareUpdateRecoveryInfo(hearingInstrument.Side, criticalChangesMade, true);
                recoveryHiid = hiid;
                // The state is set before the event so handlers already see AwaitingRecovery.
                SetState(FirmwareUpdateManagerState.AwaitingRecovery);
                FirmwareUpdateRecoveryRequired?.Invoke(recoveryInfo.Value);
                throw Failed(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedHIDisconnected, criticalChangesMade);
            }
            catch (FirmwareUpdateException)
            {
                throw;
            }
            catch (Exception e)
            {
                logger.Error(e, "ApplyFirmwareUpdateAsync failed");
                throw Failed(e is OperationCanceledException ? FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedTimeout : FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedUnexpectedError);
            }
            finally
            {
                if (dfuPlatform != null)
                {
                    platformDeviceManager.Disconnect(dfuPlatform);
                    await dfuDevice.Disconnect();
                    dfuDevice = null;
                }
                // Only a run that ended without a state of its own goes back to Idle.
                // AwaitingRecovery set by the recovery catch is kept.
                if (FirmwareUpdateManagerState == FirmwareUpdateManagerState.ApplyingFirmwareUpdate)
                {
                    SetState(FirmwareUpdateManagerState.Idle);
                }
                connectionManager.ResumeConnectionManager();
                ongoing = false;
            }
        }

        public bool OngoingFirmwareUpdate()
        {
            return ongoing;
        }

        public Exception CanApplyFirmwareUpdate(IHearingInstrument hearingInstrument, FirmwareUpdateData firmwareUpdateData)
        {
            return FirmwareUpdateChecker.CanApplyFirmwareUpdate(hearingInstrument, firmwareUpdateData);
        }

        /// <summary>
        /// The instruments restart at once: each is sent the reboot request of the remote fine tuning interface.
        /// </summary>
        public async Task RebootHearingInstrumentsSimultaneouslyAsync()
        {
            var hearingSystem = (await Singleton.Get<IHearingModel>()).CurrentHearingSystem;
            var connectionManager = await Singleton.Get<IConnectionManager>();
            // Instruments without a platform binding are skipped. A BLE error on one is logged and
            // does not stop the other.
            await Task.WhenAll(new[] { hearingSystem.HILeft, hearingSystem.HIRight }
                .Select(hi => connectionManager.GetHIPlatformBindingForHI(hi)?.HIPlatform)
                .Where(platform => platform != null)
                .Select(async platform =>
                {
                    try
                    {
                        await (await platform.Get<GNRFTWrite>()).Write(new byte[2]);
                    }
                    catch (BLEDeviceException e)
                    {
                        logger.Trace("RebootHearingInstrumentsSimultaneouslyAsync: {0}", e.Message);
                    }
                }));
        }

        private static async Task<IHearingInstrument> FindHearingInstrument(byte[] hiid)
        {
            var hearingSystem = (await Singleton.Get<IHearingModel>()).LiveHearingSystem;
            return new[] { hearingSystem.HILeft, hearingSystem.HIRight }.FirstOrDefault(hi => HearingInstrumentInfo.CompareHIIDs(hi.Info.HIID, hiid));
        }

        private async Task<bool> FindInDFUMode(IHearingInstrument hearingInstrument, CancellationToken cancellationToken)
        {
            // Scanning stops after 20 s or when the caller cancels, whichever comes first.
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeout.CancelAfter(DfuScanTimeout);
                // The field is overwritten by every scan, with null when nothing is found.
                // ApplyFirmwareUpdateAsync connects to whatever the last scan left here.
                dfuDevice = await new DfuScanningManager(await Singleton.Get<IBLEManager>()).StartDfuScanning(hearingInstrument, timeout.Token);
            }
            return dfuDevice != null;
        }

        /// <summary>
        /// Sends one DFU command and checks its answer; an instrument gone meanwhile is a BLEDeviceException.
        /// </summary>
        private async Task Send(PlatformCommand command, PlatformNotify notify, Task<bool> lost, IEnumerable<byte> message, FirmwareUpdateManagerFirmwareUpdateIdleStatus failure)
        {
            // The sequence is copied once, so the byte written and the byte checked in the answer
            // are the same opcode.
            var data = message.ToArray();
            // Reset comes before the write so that an answer to an earlier command cannot be taken
            // as the answer to this one.
            notify.Reset();
            await command.Write(data);
            var answered = notify.WaitForResponse();
            // The lost task was created once before the certificate, so a disconnection at any
            // point in the DFU run ends the wait for the current command.
            if (await Task.WhenAny(answered, lost) == lost)
            {
                throw new BLEDeviceDisconnectedException(command.Platform.Device);
            }
            var answer = await answered;
            // The answer must echo the operation with the high bit set and carry status 0. A chunk
            // (02) must be answered 82 00. A short answer, any other status, or no answer fails
            // with rollbackRequired set.
            if (answer == null || answer.Length < 2 || answer[0] != (data[0] | DfuAnswer) || answer[1] != 0)
            {
                logger.Warn("DFU command {0} answered {1}", data[0], answer == null ? "nothing" : BitConverter.ToString(answer));
                throw Failed(failure, true);
            }
        }

        private static async Task<bool> WaitUntil(Func<bool> condition, CancellationToken cancellationToken)
        {
            // The condition is polled every 200 ms and gives up after 60 s of waiting, about 300
            // polls. Cancellation is noticed only between polls, so at most 200 ms late.
            for (var waited = TimeSpan.Zero; !condition(); waited += TimeSpan.FromMilliseconds(200))
            {
                if (waited >= ConnectTimeout || cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                await Task.Delay(200);
            }
            return true;
        }

        /// <summary>
        /// Returns the exception for the caller to throw. FirmwareUpdateIdleStatus and the last
        /// reported progress are recorded even for checks made before the update starts.
        /// </summary>
        private FirmwareUpdateException Failed(FirmwareUpdateManagerFirmwareUpdateIdleStatus idleStatus, bool rollbackRequired = false)
        {
            logger.Trace("Firmware update failed: {0} at {1}", idleStatus, FirmwareUpdateProgress);
            FirmwareUpdateIdleStatus = idleStatus;
            return new FirmwareUpdateException(idleStatus, FirmwareUpdateProgress, rollbackRequired);
        }

        private void Report(IProgress<FirmwareUpdateProgress> progressObserver, FirmwareUpdateManagerFirmwareUpdatePhase phase, double percentageCompleted)
        {
            FirmwareUpdateProgress = new FirmwareUpdateProgress(phase, percentageCompleted);
            progressObserver?.Report(FirmwareUpdateProgress);
            FirmwareUpdateProgressChanged?.Invoke(FirmwareUpdateProgress);
        }

        private void SetState(FirmwareUpdateManagerState state)
        {
            // Handlers are called only on a real change of state.
            if (FirmwareUpdateManagerState != state)
            {
                FirmwareUpdateManagerState = state;
                FirmwareUpdateManagerStateChanged?.Invoke(state);
            }
        }
    }
}
