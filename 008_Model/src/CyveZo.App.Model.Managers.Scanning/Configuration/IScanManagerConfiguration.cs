/*
 * Mutable scan settings: a signal-strength cutoff and a monitoring interval.
 */
using CyveZo.App.Model.PairingProvider;
using System;

namespace CyveZo.App.Model.Managers.Scanning.Configuration
{
    public interface IScanManagerConfiguration
    {
        int DiscoverDeviceRssiThreshold { get; set; }

        TimeSpan DefaultMonitoringInterval { get; set; }
    }
}
