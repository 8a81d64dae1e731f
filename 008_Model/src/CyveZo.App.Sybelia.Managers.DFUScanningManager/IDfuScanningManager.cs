using BLE;
using BLE.Client.Helpers;
using Model;
using CyveZo.App.Model.DataTypes;
using CyveZo.XPlatform.CloudCommonData.BaseSnapshot;
using CyveZo.XPlatform.Common.Logging;
using CyveZo.XPlatform.Helpers.Extensions.Diagnostics;
using CyveZo.XPlatform.HardwareExtensions;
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
