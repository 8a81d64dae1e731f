using System;

namespace CyveZo.App.Model.Managers.Scanning.Configuration
{
    public class ScanManagerConfiguration:IScanManagerConfiguration
    {

        /// <summary>
        /// The threshold for discover device (-60 strongest, older values 90 worst)
        /// </summary>
        public int DiscoverDeviceRssiThreshold { get; set; } = -60;

        public TimeSpan DefaultMonitoringInterval { get; set; } = TimeSpan.FromSeconds(10);
    }
}
