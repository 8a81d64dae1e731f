/*
 * Bridges a local BLE manager to a remote channel. It registers start-scan and stop-scan handlers
 * with a command dispatcher, forwards them to the BLE manager and answers each with a response
 * carrying the command's id. It also relays device, adapter-state and scan-state events to the
 * peripheral router. Newly added devices are wrapped as proxy devices and kept in a dictionary
 * keyed by device id, which is pruned of disconnected entries before each scan start and emptied
 * on reset or dispose. Failures in command handling and event sending are logged and not rethrown.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager;
using CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral;
using CyveZo.XPlatform.RemoteCommunication.Peripheral.Extensions;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Ble
{
    internal sealed class ProxyBleManager : IDisposable
    {
        private readonly IBleManager _bleManager;
        private readonly IRemoteChannelPeripheralRouter _remoteChannelPeripheralRouter;
        /// <summary>
        /// Holds one proxy per device id added through DeviceUpdate; not readonly because
        /// RemoveDisconnectedDevices swaps in a new instance rather than removing entries in place.
        /// </summary>
        private ConcurrentDictionary<Guid, ProxyBleDevice> _devices;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly ILogger _logger;
        /// <summary>
        /// Makes Dispose run its unsubscribe and cleanup work only once.
        /// </summary>
        private bool _disposed;

        public ProxyBleManager(IBleManager bleManager, IRemoteChannelPeripheralRouter peripheralRouter, ICommandDispatcher dispatcher, ILoggerFactory loggerFactory)
        {
            // Logging is optional and falls back to a null factory, while the BLE manager and
            // router are required and rejected when null.
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _remoteChannelPeripheralRouter = peripheralRouter ?? throw new ArgumentNullException(nameof(peripheralRouter));
            // Stored so each ProxyBleDevice created on discovery gets the same dispatcher.
            _commandDispatcher = dispatcher;

            _devices = new ConcurrentDictionary<Guid, ProxyBleDevice>();

            _logger = _loggerFactory.CreateLogger(nameof(ProxyBleManager));

            // Register commands in dispatching table
            dispatcher.RegisterListener<StartScanCommand>(StartScanCommand);
            dispatcher.RegisterListener<StopScanCommand>(StopScanCommand);

            // These three subscriptions are matched by the unsubscriptions in Dispose.
            _bleManager.DeviceUpdate += BleManagerOnDeviceUpdate;
            _bleManager.StateChanged += BleManagerOnStateChanged;
            _bleManager.ScanStateChanged += BleManagerScanStateChanged;

            _logger.Debug("ProxyBleManager created");
        }

        /// <summary>
        /// Resets every proxy first, then disposes and removes them all; the work is synchronous,
        /// and awaiting Task.Delay(0) awaits an already completed task.
        /// </summary>
        public async Task ResetAsync()
        {
            ResetDevices();
            CleanupDevices();
            await Task.Delay(0);
        }

        private async Task<ResponseBase> StartScanCommand(StartScanCommand args)
        {
            args.TraceCommandBaseToLogger(_logger);
            try
            {
                // Pruning first means a device that dropped out can be wrapped afresh when
                // rediscovered, because an add event for an id still in the map is ignored.
                RemoveDisconnectedDevices();
                await _bleManager.StartScanning(args.Parameters.Timeout, args.Parameters.ScanType, args.Parameters.ServiceIds).ConfigureAwait(false);
                return new StartScanResponse { Id = args.Id };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"StartScanCommand with id {args.Id} error: {ex.Message}");
                // The error response still carries the command id so the caller can match it to
                // its request.
                return new StartScanResponse(ResponseErrors.InternalServerError, $"Failed to start scan {args.Id} {ex.Message}") { Id = args.Id };
            }
        }

        private void RemoveDisconnectedDevices()
        {
            // Materialized with ToList so the same snapshot is used both to build the kept set and
            // to dispose the removed entries.
            var disconnectedDevices = _devices.Where(d => d.Value.IsDisconnected).ToList();
            var remainingDevices = _devices.Except(disconnectedDevices);
            // Example: with A connected and B disconnected, the new map holds only A, and B is
            // disposed only after it is out of the map.
            _devices = new ConcurrentDictionary<Guid, ProxyBleDevice>(remainingDevices.ToDictionary(e => e.Key, e => e.Value));
            foreach (var device in disconnectedDevices)
            {
                device.Value.Dispose();
            }
        }

        private async Task<ResponseBase> StopScanCommand(StopScanCommand args)
        {
            args.TraceCommandBaseToLogger(_logger);
            try
            {
                await _bleManager.StopScanning();
                return new StopScanResponse { Id = args.Id };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"StopScanCommand error: {ex.Message}");

                return new StopScanResponse(ResponseErrors.InternalServerError, $"Failed to stop scan {args.Id} {ex.Message}") { Id = args.Id };
            }
        }

        // Device Discovery Events
        private async void BleManagerOnDeviceUpdate(object sender, DeviceUpdateEventArgs e)
        {
            // The handler is async void, so send failures are caught below; otherwise they would
            // escape with no caller to observe them.
            _logger.Debug($"DeviceUpdate event: Device={e.Device.DeviceId}, Added={e.Added}");

            if (e.Added)
            {
                // A duplicate add returns early, so no DeviceUpdateEvent is sent for it.
                if (_devices.ContainsKey(e.Device.DeviceId))
                {
                    _logger.Warn($"DeviceUpdate - New Device, but device is already known: {e.Device.DeviceId}");
                    return;
                }

                var device = new ProxyBleDevice(e.Device, _remoteChannelPeripheralRouter, _commandDispatcher, _loggerFactory);
                _devices[e.Device.DeviceId] = device;
                _logger.Debug($"Adding device: {e.Device.DeviceId}");
            }

            // Non-add updates do not touch the dictionary; they are only forwarded, and entries
            // leave the map through pruning, reset or dispose.
            try
            {
                await _remoteChannelPeripheralRouter.SendAsync(new DeviceUpdateEvent
                {
                    Added = e.Added,
                    DeviceId = e.Device.DeviceId,
                    Rssi = e.Device.Rssi,
                    SignalStrength = e.Device.SignalStrength
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"DeviceUpdate event send error: {ex.Message}");
            }
        }

        private async void BleManagerOnStateChanged(object sender, BleManagerStateChangeEventArgs e)
        {
            _logger.Debug($"StateChanged event: Old State={e.OldState}, New State={e.NewState}");
            try
            {
                // Sends the old and new adapter state together so the remote side receives the
                // full transition.
                await _remoteChannelPeripheralRouter.SendAsync(new BleManagerStateChangedEvent { OldState = e.OldState, NewState = e.NewState });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"StateChanged event send error: {ex.Message}");
            }
        }

        private async void BleManagerScanStateChanged(object sender, ScanStateChangedEventArgs e)
        {
            _logger.Debug($"ScanStateChanged event: New State={e.State}");
            try
            {
                await _remoteChannelPeripheralRouter.SendAsync(new ScanStateChangedEvent { State = e.State });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"ScanStateChanged event send error: {ex.Message}");
            }
        }

        private void CleanupDevices()
        {
            // Each proxy is disposed before the map is cleared, so no entry is dropped without
            // being disposed.
            foreach (var device in _devices.Values)
            {
                device.Dispose();
            }

            _devices.Clear();
        }

        private void ResetDevices()
        {
            foreach (var device in _devices.Values)
            {
                // Unlike CleanupDevices, this keeps the proxies in the map.
                device.Reset();
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first completes.
            if (!_disposed)
            {
                if (_bleManager != null)
                {
                    // Unregister from events
                    _bleManager.DeviceUpdate -= BleManagerOnDeviceUpdate;
                    _bleManager.StateChanged -= BleManagerOnStateChanged;
                    _bleManager.ScanStateChanged -= BleManagerScanStateChanged;

                    // The injected BLE manager is disposed here, so this class treats it as owned.
                    _bleManager.Dispose();
                }

                CleanupDevices();

                _disposed = true;
            }
        }
    }
}
