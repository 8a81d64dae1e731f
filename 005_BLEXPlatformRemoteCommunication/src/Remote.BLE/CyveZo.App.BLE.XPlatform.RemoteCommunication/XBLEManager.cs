/*
 * Wraps a platform BLE manager behind the IBleManager contract and sends scan results and state
 * changes through an invoker before raising events. Starting a scan clears the discovered list,
 * starts the platform scan and schedules a delayed stop tied to the current cancellation source. A
 * newer scan makes that pending stop return without stopping anything, while StopScanning makes it
 * fire early. Each platform device gets one wrapper per UUID, kept in a dictionary shared by scan
 * handling and CreateDevice. Disposal stops scanning and disconnects every wrapper created so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.BLE;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;

namespace BLE.XPlatform.RemoteCommunication {
  public class XBLEManager : IBleManager, IDisposable {
    // ReSharper disable once InconsistentNaming
    protected IBLEManager manager;
    /// <summary>
    /// Holds only wrappers seen since the last StartScanning; wrappedDevices keeps them across
    /// scans.
    /// </summary>
    private List<IBleDevice> discoveredDevices = new List<IBleDevice>();
    private Dictionary<Guid, XBLEDevice> wrappedDevices = new Dictionary<Guid, XBLEDevice>();
    /// <summary>
    /// Last reported state, passed as the previous state in StateChanged.
    /// </summary>
    private BleManagerState oldState;
    private IXBLEInvoker invoker;
    /// <summary>
    /// Non-null while a scan is running, which is what IsScanning reports.
    /// </summary>
    public CancellationTokenSource scanCancel;
    public bool ForceWriteReliable;

    public XBLEManager(IBLEManager aManager, IXBLEInvoker aInvoker) {
      manager = aManager;
      invoker = aInvoker;

      // Seeded before subscribing so the first StateChanged carries a real previous state.
      oldState = State;

      manager.OnStateChanged += Manager_OnStateChanged;
    }

    public IReadOnlyList<IBleDevice> FoundDevices { get { return discoveredDevices; } }

    public bool IsScanning => scanCancel != null;

    public IXBLEInvoker Invoker { get { return invoker; } }

    public event EventHandler<DeviceUpdateEventArgs> DeviceUpdate;

    public event EventHandler<BleManagerStateChangeEventArgs> StateChanged;

    public event EventHandler<ScanStateChangedEventArgs> ScanStateChanged;

    public BleManagerState State {
      get { return manager.State.ToBleManagerState(); }
    }
    /// <summary>
    /// Returns an already completed task; the scan work runs inside the invoker. An empty uuids
    /// array passes a null filter to the platform scan.
    /// </summary>
    public virtual Task StartScanning(TimeSpan duration, ScanType scanType, params Uuid[] uuids) {
      invoker.Invoke(() => {
        scanCancel?.Cancel();
        scanCancel = new CancellationTokenSource();

        discoveredDevices.Clear();

        ScanStateChanged?.Invoke(this, new ScanStateChangedEventArgs(ScanState.Scanning));
        manager.StartScanning(HandleFoundScannedDevice, uuids.Length == 0 ? null : uuids.Select(e => e.Value).ToList());
        SendStopScanEvent(duration);
        return Task.FromResult<object>(null);
      });
      return Task.FromResult<object>(null);
    }

    private async Task SendStopScanEvent(TimeSpan duration) {
      // Captured so the delayed callback can tell whether its scan is still the current one.
      var cancel = scanCancel;
      await invoker.Invoke(async () => {
        try {
          // Cancellation ends the wait early and the exception is swallowed, so the stop below
          // still runs.
          await Task.Delay((int)duration.TotalMilliseconds, cancel.Token);
        }
        catch {
        }

        // Example: scan A is replaced by scan B, so A's delay is cancelled but scanCancel now
        // holds B's source, and A returns without stopping B.
        if (scanCancel != null && scanCancel != cancel) {
          return Task.FromResult<object>(null);
        }

        manager.StopScanning();
        ScanStateChanged?.Invoke(this, new ScanStateChangedEventArgs(ScanState.Stopped));
        scanCancel?.Dispose();
        scanCancel = null;

        return Task.FromResult<object>(null);
      });
    }
    public virtual async Task StopScanning() {
      var canceller = scanCancel;
      // Cleared before cancelling so the pending stop callback finds null and goes on to stop the
      // platform scan.
      scanCancel = null;
      canceller?.Cancel();

      await Task.Yield();
    }
    protected void ClearDiscoveredDevices() {
      discoveredDevices.Clear();
    }
    protected void HandleFoundScannedDevice(IBLEDevice device, BLEAdvertisementPackage advertismentData,
                                            int rssi) {
      invoker.Invoke<object>(() => {
        var newScan = false;
        XBLEDevice bleDevice;

        // Reuses the existing wrapper, so repeated sightings update the same object.
        if (!wrappedDevices.TryGetValue(device.UUID, out bleDevice)) {
          bleDevice = new XBLEDevice(this, device);
          wrappedDevices.Add(device.UUID, bleDevice);
        }

        // newScan is true only the first time a device appears in the current scan.
        if (!discoveredDevices.Contains(bleDevice)) {
          discoveredDevices.Add(bleDevice);
          newScan = true;
        }

        bleDevice.AdvertisementPackage = advertismentData;
        bleDevice.Rssi = rssi;

        DeviceUpdate?.Invoke(this, new DeviceUpdateEventArgs(bleDevice, newScan));
        return null;
      });
    }

    /// <summary>
    /// The platform state argument is ignored; State is read again inside the invoker.
    /// </summary>
    private void Manager_OnStateChanged(BLEState state) {
      invoker.Invoke<object>(() => {
        var newState = State;
        StateChanged?.Invoke(this, new BleManagerStateChangeEventArgs(oldState, newState));
        oldState = newState;
        return null;
      });
    }

    public virtual IHearingInstrumentIdentityProvider CreateIdentityProvider() {
      return new XBLEHearingInstrumentProvider(this);
    }

    /// <summary>
    /// Shares the wrapper dictionary with scan handling, so both return the same object for a UUID.
    /// </summary>
    public IBleDevice CreateDevice(IBLEDevice device) {
      XBLEDevice bleDevice;

      if (!wrappedDevices.TryGetValue(device.UUID, out bleDevice)) {
        bleDevice = new XBLEDevice(this, device);
        wrappedDevices.Add(device.UUID, bleDevice);
      }

      return bleDevice;
    }

    #region IDisposable implementation
    private bool disposedValue = false;

    protected virtual void Dispose(bool disposing) {
      if (!disposedValue) {
        if (disposing) {
          // The returned task is not awaited.
          StopScanning();

          foreach (var device in wrappedDevices.Values) {
            device.Disconnect();
          }
        }

        disposedValue = true;
      }
    }

    public void Dispose() {
      Dispose(true);
    }
    #endregion
  }

  public delegate T IXBLAction<T>();

  public interface IXBLEInvoker {
    T Invoke<T>(IXBLAction<T> action);
  }
}
