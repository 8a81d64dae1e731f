/*
 * Event data carrying the BleScanPair whose scanning state changed. It is stored as passed.
 */
using CyveZo.App.Model.Managers.Scanning;
using System;

namespace CyveZo.App.Model.Managers
{
    public class DeviceScanningStateChangedEventArgs : EventArgs
    {
        public BleScanPair ScanPair { get; }

        public DeviceScanningStateChangedEventArgs(BleScanPair scanPair)
        {
            ScanPair = scanPair;
        }
    }
}
