/*
 * Wraps one BLE characteristic so remote commands can drive it and its events can reach the remote
 * side. The constructor subscribes to the characteristic's notification and indication events and
 * registers five command handlers with the dispatcher, keyed by this characteristic. Each handler
 * turns a command into a read, write, enable/disable or discover call on the characteristic and
 * returns a response, turning exceptions into error responses instead of letting them escape.
 * Device-originated notifications and indications are repackaged as events and sent through the
 * router. Descriptor proxies created during discovery live in a dictionary until Dispose, which
 * also removes the subscriptions and handler registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Exceptions;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Helpers;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral;
using CyveZo.XPlatform.RemoteCommunication.Peripheral.Extensions;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Ble
{
    internal sealed class ProxyBleCharacteristic : IDisposable
    {
        /// <summary>
        /// Shared zero-length array returned when discovery yields nothing, so the response always
        /// carries a non-null UUID list without allocating a new array each time.
        /// </summary>
        private static readonly Contracts.Ble.Uuid[] EmptyUuidList = new Contracts.Ble.Uuid[0];

        private readonly IBleCharacteristic _bleCharacteristic;
        private readonly IRemoteChannelPeripheralRouter _remoteChannelPeripheralRouter;
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds one proxy per descriptor found by DiscoverDescriptors; repeated discovery only
        /// adds descriptors that are not already keys, so a descriptor is not wrapped twice.
        /// </summary>
        private readonly Dictionary<IBleDescriptor, ProxyBleDescriptor> _descriptors;

        private bool _disposed;

        public ProxyBleCharacteristic(IBleCharacteristic characteristic, IRemoteChannelPeripheralRouter remoteChannelPeripheralRouter, ICommandDispatcher commandDispatcher, ILoggerFactory loggerFactory)
        {
            _bleCharacteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            _remoteChannelPeripheralRouter = remoteChannelPeripheralRouter ?? throw new ArgumentNullException(nameof(remoteChannelPeripheralRouter));
            _commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            // The logger factory is optional: a null argument falls back to NullLoggerFactory, so
            // _logger is never null and no logging call below needs a null check.
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _logger = _loggerFactory.CreateLogger(nameof(ProxyBleCharacteristic));

            // These event subscriptions make the characteristic hold a reference to this proxy,
            // which keeps it reachable until Dispose removes them.
            _bleCharacteristic.NotificationReceived += OnNotificationReceived;
            _bleCharacteristic.IndicationReceived += OnIndicationReceived;

            _descriptors = new Dictionary<IBleDescriptor, ProxyBleDescriptor>();
            // The dictionary is created before the handlers are registered because
            // DiscoverDescriptors writes into it, and a command could be dispatched as soon as
            // registration happens.
            RegisterListeners();

            _logger.Debug($"ProxyBleCharacteristic with Uuid {characteristic.Uuid} created");
        }

        public void Dispose()
        {
            // The flag makes Dispose idempotent: a second call finds _disposed set and does
            // nothing.
            if (!_disposed)
            {
                if (_bleCharacteristic != null)
                {
                    _bleCharacteristic.NotificationReceived -= OnNotificationReceived;
                    _bleCharacteristic.IndicationReceived -= OnIndicationReceived;

                    // These five calls mirror the registrations in RegisterListeners, using the
                    // same command types, characteristic and handler methods.
                    _commandDispatcher?.UnregisterCharacteristicListener<ReadCharacteristicCommand>(_bleCharacteristic, ReadCharacteristic);
                    _commandDispatcher?.UnregisterCharacteristicListener<DiscoverDescriptorsCommand>(_bleCharacteristic, DiscoverDescriptors);
                    _commandDispatcher?.UnregisterCharacteristicListener<WriteCharacteristicCommand>(_bleCharacteristic, WriteCharacteristic);
                    _commandDispatcher?.UnregisterCharacteristicListener<SetIndicationsStatusCommand>(_bleCharacteristic, SetIndicationsStatus);
                    _commandDispatcher?.UnregisterCharacteristicListener<SetNotificationsStatusCommand>(_bleCharacteristic, SetNotificationsStatus);
                }

                // Each descriptor proxy is disposed before the dictionary is cleared, so its own
                // dispatcher registrations are released along with this characteristic's.
                foreach (var descriptor in _descriptors)
                {
                    descriptor.Value.Dispose();
                }

                _descriptors.Clear();

                _disposed = true;
            }
        }

        /// <summary>
        /// Passes the payload and the WriteWithoutResponse flag straight to the characteristic. A
        /// successful write answers with an empty response carrying only the command Id.
        /// </summary>
        private async Task<ResponseBase> WriteCharacteristic(WriteCharacteristicCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);

            try
            {
                // The trace check keeps the payload from being converted to a hex string when
                // trace logging is off.
                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace($"WriteCharacteristic: Id={command.Id}, DeviceId={command.DeviceId}, CharacteristicId={command.CharacteristicId}, Data={command.Parameters.Value.ToHexString()}");
                }

                // An InsufficientAuthenticationException is caught first and answered with
                // RequestNotAllowed; any other failure falls through to the general catch and is
                // answered with Other. In both cases the command Id is copied into the response.
                await _bleCharacteristic.Write(command.Parameters.Value, command.Parameters.WriteWithoutResponse);

                return new WriteCharacteristicResponse
                {
                    Id = command.Id
                };
            }
            catch (InsufficientAuthenticationException ex)
            {
                _logger.Warn(ex, $"Unable to write Characteristics: Insufficient-Authentication. id: {command.Id}.");

                return new WriteCharacteristicResponse(ResponseErrors.RequestNotAllowed, $"Unable to write Characteristics: Insufficient-Authentication. id: {command.Id}.")
                {
                    Id = command.Id
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error handing WriteCharacteristicCommand with id {command.Id}: {ex.Message}.");

                return new WriteCharacteristicResponse(ResponseErrors.Other, $"Error handing WriteCharacteristic command with id {command.Id} {ex.Message}")
                {
                    Id = command.Id
                };
            }
        }

        /// <summary>
        /// Reads the current value and returns it in the response's Value. Failures are mapped the
        /// same way as in WriteCharacteristic, and in the general case the exception type name is
        /// included in the message.
        /// </summary>
        private async Task<ResponseBase> ReadCharacteristic(ReadCharacteristicCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);

            try
            {
                var result = await _bleCharacteristic.Read();

                // The hex conversion of the value that was read only happens when tracing is
                // enabled.
                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace($"ReadCharacteristic: Id={command.Id}, DeviceId={command.DeviceId}, CharacteristicId={command.CharacteristicId}, Data={result.ToHexString()}");
                }

                return new ReadCharacteristicResponse
                {
                    Id = command.Id,
                    Value = result
                };
            }
            catch (InsufficientAuthenticationException ex)
            {
                _logger.Warn(ex, $"Unable to read Characteristics: Insufficient-Authentication. id: {command.Id}.");

                return new ReadCharacteristicResponse(ResponseErrors.RequestNotAllowed, $"Unable to read Characteristics: Insufficient-Authentication. id: {command.Id}.")
                {
                    Id = command.Id
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error handing ReadCharacteristicCommand with id {command.Id}: {ex.Message}.");

                return new ReadCharacteristicResponse(ResponseErrors.Other, $"Error handing ReadCharacteristic command with id {command.Id} / {ex.GetType().Name} {ex.Message}")
                {
                    Id = command.Id
                };
            }
        }

        /// <summary>
        /// A true Enable flag turns notifications on and false turns them off. Any exception is
        /// logged and returned as an Other error response.
        /// </summary>
        private async Task<ResponseBase> SetNotificationsStatus(SetNotificationsStatusCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);

            try
            {
                if (command.Parameters.Enable)
                {
                    await _bleCharacteristic.EnableNotifications();
                }
                else
                {
                    await _bleCharacteristic.DisableNotifications();
                }

                return new SetNotificationsStatusResponse
                {
                    Id = command.Id
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error handing SetNotificationsStatusCommand with id {command.Id}: {ex.Message}.");

                return new SetNotificationsStatusResponse(ResponseErrors.Other, $"Error handing SetNotificationsStatus command with id {command.Id} {ex.Message}");
            }
        }

        /// <summary>
        /// Same shape as SetNotificationsStatus, but it switches indications instead of
        /// notifications.
        /// </summary>
        private async Task<ResponseBase> SetIndicationsStatus(SetIndicationsStatusCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);

            try
            {
                if (command.Parameters.Enable)
                {
                    await _bleCharacteristic.EnableIndications();
                }
                else
                {
                    await _bleCharacteristic.DisableIndications();
                }

                return new SetIndicationsStatusResponse
                {
                    Id = command.Id
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error handing SetIndicationsStatusCommand with id {command.Id}: {ex.Message}.");

                return new SetIndicationsStatusResponse(ResponseErrors.Other, $"Error handing SetIndicationsStatus command with id {command.Id} {ex.Message}");
            }
        }

        /// <summary>
        /// Discovers descriptors, optionally narrowed to the requested UUIDs, wraps the new ones in
        /// ProxyBleDescriptor instances and returns the UUIDs of everything that was found.
        /// </summary>
        private async Task<ResponseBase> DiscoverDescriptors(DiscoverDescriptorsCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);

            try
            {
                // ToList materialises the discovery result once, so the same list feeds both proxy
                // creation and the response.
                var result = (await _bleCharacteristic.DiscoverDescriptors(command.Parameters.DescriptorUuids)).ToList();

                // Except drops descriptors that already have a proxy, and duplicates within the
                // result. For example, if the result is [A, B] and A is already a key, only B gets
                // a new proxy, while the response still lists the UUIDs of both A and B.
                foreach (var descriptor in result.Except(_descriptors.Keys))
                {
                    _descriptors[descriptor] = new ProxyBleDescriptor(descriptor, _commandDispatcher, _loggerFactory);
                }

                return new DiscoverDescriptorsResponse
                {
                    Id = command.Id,
                    Descriptors = GetDiscoveredDescriptors(result)
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error handing DiscoverDescriptorsCommand with id {command.Id}: {ex.Message}.");

                return new DiscoverDescriptorsResponse(ResponseErrors.Other, $"Error handing DiscoverDescriptors command with id {command.Id} {ex.Message}");
            }
        }

        /// <summary>
        /// An async void event handler, so the send is wrapped in try/catch: an exception escaping
        /// it could not be observed by the raiser of the event.
        /// </summary>
        private async void OnNotificationReceived(object sender, NotificationReceivedEventArgs e)
        {
            _logger.Debug($"Notification received: {e.Characteristic.Uuid}");

            // Device, service and characteristic ids come from the wrapped characteristic rather
            // than the event args. The payload is copied with ToArray so the message has its own
            // array.
            var message = new NotificationReceivedEvent(_bleCharacteristic.Service.Device.DeviceId)
            {
                ServiceId = _bleCharacteristic.Service.Uuid,
                CharacteristicId = _bleCharacteristic.Uuid,
                Data = e.Data.ToArray()
            };

            try
            {
                await _remoteChannelPeripheralRouter.SendAsync(message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error sending NotificationReceivedEvent: {ex.Message}.");
            }
        }

        /// <summary>
        /// Counterpart of OnNotificationReceived for indications, with the same message
        /// construction and the same exception handling around the send.
        /// </summary>
        private async void OnIndicationReceived(object sender, IndicationReceivedEventArgs e)
        {
            _logger.Debug($"Indication received: {e.Characteristic.Uuid}");

            var message = new IndicationReceivedEvent(_bleCharacteristic.Service.Device.DeviceId)
            {
                ServiceId = _bleCharacteristic.Service.Uuid,
                CharacteristicId = _bleCharacteristic.Uuid,
                Data = e.Data.ToArray()
            };

            try
            {
                await _remoteChannelPeripheralRouter.SendAsync(message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error sending IndicationReceivedEvent: {ex.Message}.");
            }
        }

        /// <summary>
        /// A null or empty input returns the shared EmptyUuidList. Otherwise the result has one
        /// UUID per descriptor, in input order; for example, three descriptors produce a
        /// three-element array.
        /// </summary>
        private static Contracts.Ble.Uuid[] GetDiscoveredDescriptors(IEnumerable<IBleDescriptor> result)
        {
            var discoveredDescriptors = result?.ToArray();

            if (discoveredDescriptors == null || !discoveredDescriptors.Any())
            {
                return EmptyUuidList;
            }

            return discoveredDescriptors.Select(x => x.Uuid).ToArray();
        }

        /// <summary>
        /// Each registration pairs a command type with this characteristic, so the dispatcher can
        /// send commands aimed at this characteristic to the matching method here. Dispose removes
        /// the same five registrations.
        /// </summary>
        private void RegisterListeners()
        {
            // Register listeners in charge of translating the Domain Commands to
            // BleCharacteristic method calls.
            _commandDispatcher.RegisterCharacteristicListener<DiscoverDescriptorsCommand>(_bleCharacteristic, DiscoverDescriptors);
            _commandDispatcher.RegisterCharacteristicListener<ReadCharacteristicCommand>(_bleCharacteristic, ReadCharacteristic);
            _commandDispatcher.RegisterCharacteristicListener<WriteCharacteristicCommand>(_bleCharacteristic, WriteCharacteristic);
            _commandDispatcher.RegisterCharacteristicListener<SetIndicationsStatusCommand>(_bleCharacteristic, SetIndicationsStatus);
            _commandDispatcher.RegisterCharacteristicListener<SetNotificationsStatusCommand>(_bleCharacteristic, SetNotificationsStatus);
        }
    }
}
