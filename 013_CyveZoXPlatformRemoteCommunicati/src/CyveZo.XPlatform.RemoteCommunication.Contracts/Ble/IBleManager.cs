/*
 * Declares the scanner that finds BLE devices: it keeps the found devices, reports adapter and
 * scan state changes through events, and scans for a set duration and scan type, optionally
 * filtered by service UUIDs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleManager : IDisposable
    {
        IReadOnlyList<IBleDevice> FoundDevices { get; }

        bool IsScanning { get; }

        BleManagerState State { get; }

        event EventHandler<DeviceUpdateEventArgs> DeviceUpdate;

        event EventHandler<BleManagerStateChangeEventArgs> StateChanged;

        event EventHandler<ScanStateChangedEventArgs> ScanStateChanged;

        Task StartScanning(TimeSpan duration, ScanType scanType, params Uuid[] uuids);

        Task StopScanning();
    }
}
