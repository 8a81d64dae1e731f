/*
 * Contract for Bluetooth LE scanning of hearing-aid pairs. Scan outcomes are raised as
 * ScanningEvent values, searching on and off as a bool, and a search yields BleScanPair results.
 */
using BLE;
using Model;
using CyveZo.App.Model.DataTypes;
using CyveZo.App.Model.Managers.Scanning.Configuration;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.Model.Managers.Scanning
{
    /// <summary>
    /// Describes possible outcomes of a search for HearingAids
    /// </summary>
    public enum ScanningEvent
    {
        /// <summary>
        /// Members are implicitly numbered 0 to 3 in declaration order, so inserting one shifts the
        /// later values.
        /// </summary>
        FoundCompleteHearingAids,
        FoundIncompleteHearingAids,
        FoundNoHearingAids,
        ResolvingHearingAid
    }

    public interface IBleScanManager
    {
        /// <summary>
        /// Receives the RSSI threshold and monitoring interval from IScanManagerConfiguration.
        /// </summary>
        void Initialize(IScanManagerConfiguration configuration);

        event EventHandler<ScanningEvent> ScanStatusChanged;

        event EventHandler<bool> SearchingChanged;

        void StopScanning();

        /// <summary>
        /// With the default token the search cannot be cancelled from outside.
        /// </summary>
        Task<List<BleScanPair>> SearchForDevices(CancellationToken cancellationToken = default(CancellationToken));
    }
}
