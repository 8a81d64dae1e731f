/*
 * Defines firmware update control for hearing instruments: state, progress and idle result are
 * readable as properties and are also reported through events. ApplyFirmwareUpdateAsync runs an
 * update for an instrument identified by its hiid bytes, and CanApplyFirmwareUpdate checks one
 * beforehand. A recovery group of methods sets up, reads, probes and cancels recovery.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.HI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace Model
{
    public interface IFirmwareUpdateManager
    {
        event FirmwareUpdateManagerStateChanged FirmwareUpdateManagerStateChanged;
        event FirmwareUpdateRecoveryRequired FirmwareUpdateRecoveryRequired;
        event FirmwareUpdateProgressChanged FirmwareUpdateProgressChanged;
        event EventHandler FirmwareUpdateCompleted;

        FirmwareUpdateManagerState FirmwareUpdateManagerState { get; }
        FirmwareUpdateProgress FirmwareUpdateProgress { get; }
        FirmwareUpdateManagerFirmwareUpdateIdleStatus FirmwareUpdateIdleStatus { get; }

        void SetupRecoveryInfoState();
        /// <summary>
        /// The return type is nullable, so callers must handle the case where no recovery info
        /// exists.
        /// </summary>
        FirmwareUpdateRecoveryInfo? GetFirmwareUpdateRecoveryInfo();
        Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateRecoveryHIModeAsync(bool awaitConnectedStateInNormalMode = true);
        Task<FirmwareUpdateManagerHIMode> GetFirmwareUpdateHIModeAsync(byte[] hiid,
            bool awaitConnectedStateInNormalMode = true, CancellationToken cancellationToken = default(CancellationToken));
        void CancelFirmwareUpdateRecovery();

        Task ApplyFirmwareUpdateAsync(byte[] hiid, FirmwareUpdateData firmwareUpdateData, IProgress<FirmwareUpdateProgress> progressObserver = null, CancellationToken hiModeCancellationToken = default(CancellationToken));
        bool OngoingFirmwareUpdate();
        /// <summary>
        /// Returns an Exception object instead of throwing it, so callers inspect the result rather
        /// than catching.
        /// </summary>
        Exception CanApplyFirmwareUpdate(IHearingInstrument hearingInstrument, FirmwareUpdateData firmwareUpdateData);

        Task RebootHearingInstrumentsSimultaneouslyAsync();

    }
}
