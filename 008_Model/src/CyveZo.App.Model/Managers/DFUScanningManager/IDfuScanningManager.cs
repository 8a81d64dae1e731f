using BLE;
using Model;
using CyveZo.App.Model.DataTypes;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.Model.Managers.DFUScanningManager
{
    /// <summary>
    /// Manages scanning for DFU targets
    /// </summary>
    public interface IDfuScanningManager
    {
        /// <summary>
        /// Stops scanning for all DFU targets
        /// </summary>
        void StopAllDfuScanning();

        /// <summary>
        /// Stops scanning for DFU targets associated with the specified hearing instrument
        /// </summary>
        /// <param name="hearingInstrument">The hearing instrument</param>
        void StopDfuScanning(IHearingInstrument hearingInstrument);

        /// <summary>
        /// Asyncronously scans for a matching DFU device
        /// </summary>
        /// <param name="hearingInstrument">The hearing instrument to scan for</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IBLEDevice> StartDfuScanning(IHearingInstrument hearingInstrument, CancellationToken cancellationToken = default(CancellationToken));
    }
}
