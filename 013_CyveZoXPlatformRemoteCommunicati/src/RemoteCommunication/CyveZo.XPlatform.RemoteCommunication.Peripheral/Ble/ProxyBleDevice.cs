using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral;
using CyveZo.XPlatform.RemoteCommunication.Peripheral.Extensions;
using BleEvents = CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Ble
{
    /// <summary>
    /// The class implements a proxy manager that represents a <see cref="BleDevice"/> in the peripheral runtime.
    /// </summary>
    internal sealed class ProxyBleDevice: IDisposable
    {
        private readonly object _servicesLock = new object();

        private readonly IBleDevice _bleDevice;
        private readonly IRemoteChannelPeripheralRouter _remoteChannelPeripheralRouter;
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;

        private bool _disposed;

        /// <summary>
        /// Last recorded signal strength.
        /// </summary>
        private SignalStrength _currentSignalLevel;

        /// <summary>
        /// Ble services
        /// </summary>
        private readonly Dictionary<IBleService, ProxyBleService> _services;

        /// <summary>
        /// Property to check if device is in disconnected state 
        /// </summary>
        public bool IsDisconnected
        {
            get
            {
                return _bleDevice.State == DeviceState.Disconnected;
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="ProxyBleDevice"/> that represents the passed <see cref="BleDevice"/>..
        /// </summary>
        /// <param name="bleDevice">The underlying <see cref="BleDevice"/>.</param>
        /// <param name="peripheralRouter"><see cref="IRemoteChannelPeripheralRouter"/> to use for network communication.</param>
        /// <param name="commandDispatcher"><see cref="ICommandDispatcher"/> to use for command dispatching.</param>
        /// <param name="loggerFactory">The logger factory to use for creating a logger. If null it uses a <see cref="NullLoggerFactory"/>.</param>.
        public ProxyBleDevice(IBleDevice bleDevice, IRemoteChannelPeripheralRouter peripheralRouter, ICommandDispatcher commandDispatcher, ILoggerFactory loggerFactory)
        {
            _bleDevice = bleDevice ?? throw new ArgumentNullException(nameof(bleDevice));
            _remoteChannelPeripheralRouter = peripheralRouter ?? throw new ArgumentNullException(nameof(peripheralRouter));
            _commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _logger = _loggerFactory.CreateLogger(nameof(ProxyBleDevice));
            _currentSignalLevel = _bleDevice.SignalStrength;

            _services = new Dictionary<IBleService, ProxyBleService>();

            RegisterDeviceEvents();

            ListenToExternalCommands();
            _logger.Debug($"ProxyBleDevice with id {bleDevice.DeviceId} created");
            
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                UnregisterDeviceEvents();
                UnregisterListeners();
                foreach (var service in _services)
                {
                    service.Value.Dispose();
                }
                _services.Clear();
                _disposed = true;
            }
        }

        public void Reset()
        {
            _bleDevice.ForgetServices();
            _bleDevice.Disconnect();
        }

        private void RegisterDeviceEvents()
        {
            _bleDevice.Disconnected += BleDeviceOnDisconnected;
            _bleDevice.StateChanged += BleDeviceOnStateChanged;
            _bleDevice.ConnectionParameterUpdate += BleDeviceOnConnectionParameterUpdate;
            _bleDevice.MtuSizeChanged += BleDeviceOnMtuSizeChanged;
            _bleDevice.NameChanged += BleDeviceOnNameChanged;
            _bleDevice.PacketLengthUpdate += BleDeviceOnPacketLengthUpdate;
            _bleDevice.SignalStrengthChanged += BleDeviceOnSignalStrengthChanged;
        }

        private void UnregisterDeviceEvents()
        {
            _bleDevice.Disconnected -= BleDeviceOnDisconnected;
            _bleDevice.StateChanged -= BleDeviceOnStateChanged;
            _bleDevice.ConnectionParameterUpdate -= BleDeviceOnConnectionParameterUpdate;
            _bleDevice.MtuSizeChanged -= BleDeviceOnMtuSizeChanged;
            _bleDevice.NameChanged -= BleDeviceOnNameChanged;
            _bleDevice.PacketLengthUpdate -= BleDeviceOnPacketLengthUpdate;
            _bleDevice.SignalStrengthChanged -= BleDeviceOnSignalStrengthChanged;
        }

        /// <summary>
        /// This function register callbacks of the proxy device to handle incoming commands from the channel.
        /// </summary>
        private void ListenToExternalCommands()
        {
            _commandDispatcher.RegisterDeviceListener<ConnectCommand>(_bleDevice, Connect);

            _commandDispatcher.RegisterDeviceListener<DiscoverServicesCommand>(_bleDevice, DiscoverServices);

            _commandDispatcher.RegisterDeviceListener<DisconnectCommand>(_bleDevice, Disconnect);

            _commandDispatcher.RegisterDeviceListener<GetNameCommand>(_bleDevice, GetName);

            _commandDispatcher.RegisterDeviceListener<NegotiateMtuSizeCommand>(_bleDevice, NegotiateMtuSize);

            _commandDispatcher.RegisterDeviceListener<ForgetServicesCommand>(_bleDevice, ForgetServices);

            _commandDispatcher.RegisterDeviceListener<UpdatePacketLengthCommand>(_bleDevice, UpdatePacketLength);

            _commandDispatcher.RegisterDeviceListener<GetMtuSizeCommand>(_bleDevice, GetMtuSize);

            _commandDispatcher.RegisterDeviceListener<GetRssiCommand>(_bleDevice, GetRssi);

            _commandDispatcher.RegisterDeviceListener<GetStateCommand>(_bleDevice, GetState);
        }

        private void UnregisterListeners()
        {
            _commandDispatcher.UnregisterDeviceListener<ConnectCommand>(_bleDevice, Connect);

            _commandDispatcher.UnregisterDeviceListener<DiscoverServicesCommand>(_bleDevice, DiscoverServices);

            _commandDispatcher.UnregisterDeviceListener<DisconnectCommand>(_bleDevice, Disconnect);

            _commandDispatcher.UnregisterDeviceListener<GetNameCommand>(_bleDevice, GetName);

            _commandDispatcher.UnregisterDeviceListener<NegotiateMtuSizeCommand>(_bleDevice, NegotiateMtuSize);

            _commandDispatcher.UnregisterDeviceListener<ForgetServicesCommand>(_bleDevice, ForgetServices);

            _commandDispatcher.UnregisterDeviceListener<UpdatePacketLengthCommand>(_bleDevice, UpdatePacketLength);

            _commandDispatcher.UnregisterDeviceListener<GetMtuSizeCommand>(_bleDevice, GetMtuSize);

            _commandDispatcher.UnregisterDeviceListener<GetRssiCommand>(_bleDevice, GetRssi);

            _commandDispatcher.UnregisterDeviceListener<GetStateCommand>(_bleDevice, GetState);
        }

        /// <summary>
        /// This function is the callback to handle a <see cref="DisconnectCommand"/> from the channel.
        /// This command does not conform with normal (modern) command pattern.
        /// </summary>
        /// <param name="command">Incoming <see cref="DisconnectCommand"/></param>
        /// <returns>Awaitable <see cref="Task{TResult}"/> by the dispatcher.</returns>
        private async Task<ResponseBase> Disconnect(DisconnectCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                await _bleDevice.Disconnect();
                return new DisconnectResponse { Id = command.Id, DeviceId = _bleDevice.DeviceId };
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling DiscoverServicesCommand: {e.Message}");
                return new DisconnectResponse(ResponseErrors.InternalServerError, $"Exception occurred while handling DiscoverServicesCommand with Id {command.Id}, {_bleDevice.DeviceId} {e.Message}")
                {
                    Id = command.Id,
                    DeviceId = _bleDevice.DeviceId
                };
            }
        }

        /// <summary>
        /// This function is the callback to handle a <see cref="ConnectCommand"/> from the channel.
        /// This command does not conform with normal (modern) command pattern.
        /// </summary>
        /// <param name="command">Incoming <see cref="ConnectCommand"/></param>
        /// <returns>Awaitable <see cref="Task{TResult}"/> by the dispatcher.</returns>
        private async Task<ResponseBase> Connect(ConnectCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                await _bleDevice.Connect(default);
                return new ConnectResponse { Id = command.Id, DeviceId = _bleDevice.DeviceId };
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling ConnectCommand with id {command.Id}: {e.Message}");
                return new ConnectResponse(ResponseErrors.InternalServerError, $"Exception occurred while handling ConnectCommand with id {command.Id} {e.Message}")
                {
                    Id = command.Id,
                    DeviceId = _bleDevice.DeviceId
                };
            }
        }

        /// <summary>
        /// This function is the callback to handle a <see cref="DiscoverServicesCommand"/> from the channel.
        /// This command does not conform with normal (modern) command pattern.
        /// </summary>
        /// <param name="command">Incoming <see cref="DiscoverServicesCommand"/></param>
        /// <returns>Awaitable <see cref="Task{TResult}"/> by the dispatcher.</returns>
        private async Task<ResponseBase> DiscoverServices(DiscoverServicesCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                var services = (await _bleDevice.DiscoverServices(command.Parameters.ServiceIds)).ToList();

                lock (_servicesLock)
                {
                    foreach (var service in services.Except(_services.Keys).ToList())
                    {
                        _services[service] = new ProxyBleService(service, _remoteChannelPeripheralRouter, _commandDispatcher, _loggerFactory);
                    }
                }

                return new BleEvents.DiscoverServicesResponse
                {
                    Id = command.Id,
                    DeviceId = _bleDevice.DeviceId,
                    Services = services.Select(s => s.Uuid).ToArray()
                };                   
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling DiscoverServicesCommand with id {command.Id}: {e.Message}");
                return new BleEvents.DiscoverServicesResponse(ResponseErrors.InternalServerError, $"Exception occurred while handling DiscoverServicesCommand with id {command.Id} {e.Message}")
                {
                    Id = command.Id,
                    DeviceId = _bleDevice.DeviceId
                };
            }
        }

        /// <summary>
        /// Command dispatcher callback to handle <see cref="GetNameCommand"/>s.
        /// </summary>
        /// <param name="command">The incoming <see cref="GetNameCommand"/>.</param>
        /// <returns>The <see cref="ResponseBase"/> response.</returns>
        private async Task<ResponseBase> GetName(GetNameCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                var response = new GetNameResponse { Id = command.Id, DeviceId = _bleDevice.DeviceId, Name = _bleDevice.Name };
                return await Task.FromResult(response);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling GetName command with id {command.Id}: {e.Message}");
                var response = new GetNameResponse(error: ResponseErrors.InternalServerError, errorMessage: $"Error handing GetName with id {command.Id} {e.Message}") { Id = command.Id, DeviceId = _bleDevice.DeviceId };
                return await Task.FromResult(response);
            }
        }

        /// <summary>
        /// Command dispatcher callback to handle <see cref="GetStateCommand"/>s.
        /// </summary>
        /// <param name="command">The incoming <see cref="GetStateCommand"/>.</param>
        /// <returns>The <see cref="ResponseBase"/> response.</returns>
        private Task<ResponseBase> GetState(GetStateCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                var response = new GetStateResponse { DeviceId = _bleDevice.DeviceId, State = _bleDevice.State, Id = command.Id };
                return Task.FromResult((ResponseBase)response);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling GetState command with id {command.Id}: {e.Message}");
                var response= new GetStateResponse(error: ResponseErrors.InternalServerError, errorMessage: $"Error handing GetState with id {command.Id} {e.Message}") { Id = command.Id };
                return Task.FromResult((ResponseBase)response);
            }
        }

        /// <summary>
        /// Command dispatcher callback to handle <see cref="GetRssiCommand"/>s.
        /// </summary>
        /// <param name="command">The incoming <see cref="GetRssiCommand"/>.</param>
        /// <returns>The <see cref="ResponseBase"/> response.</returns>
        private Task<ResponseBase> GetRssi(GetRssiCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                var response = new GetRssiResponse { DeviceId = _bleDevice.DeviceId, Rssi = _bleDevice.Rssi, Id = command.Id };
                return Task.FromResult((ResponseBase)response);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling GetRssi command with id {command.Id}: {e.Message}");
                var response = new GetRssiResponse(error: ResponseErrors.InternalServerError, errorMessage: $"Error handing GetRssi command with id {command.Id} {e.Message}") { Id = command.Id, DeviceId = _bleDevice.DeviceId };
                return Task.FromResult((ResponseBase)response);
            }
        }

        /// <summary>
        /// Command dispatcher callback to handle <see cref="GetMtuSizeCommand"/>s.
        /// </summary>
        /// <param name="command">The incoming <see cref="GetMtuSizeCommand"/>.</param>
        /// <returns>The <see cref="ResponseBase"/> response.</returns>
        private Task<ResponseBase> GetMtuSize(GetMtuSizeCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                var response = new GetMtuSizeResponse { DeviceId = _bleDevice.DeviceId, MtuSize = _bleDevice.MtuSize, Id = command.Id };
                return Task.FromResult((ResponseBase)response);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling GetMtuSize command with id {command.Id}: {e.Message}");
                var response = new GetMtuSizeResponse(error: ResponseErrors.InternalServerError, errorMessage: $"Error handing GetMtuSize command with id {command.Id} {e.Message}") { Id = command.Id, DeviceId = _bleDevice.DeviceId };
                return Task.FromResult((ResponseBase)response);
            }
        }

        /// <summary>
        /// Command dispatcher callback to handle <see cref="UpdatePacketLengthCommand"/>s.
        /// </summary>
        /// <param name="command">The incoming <see cref="UpdatePacketLengthCommand"/>.</param>
        /// <returns>The <see cref="ResponseBase"/> response.</returns>
        private async Task<ResponseBase> UpdatePacketLength(UpdatePacketLengthCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                await _bleDevice.UpdatePacketLength(command.Parameters.RequestedLength);
                return new UpdatePacketLengthResponse { DeviceId = _bleDevice.DeviceId, Id = command.Id };
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling UpdatePacketLength command with id {command.Id}: {e.Message}");
                var response = new UpdatePacketLengthResponse(error: ResponseErrors.InternalServerError, errorMessage: $"Error handing UpdatePacketLength command with id {command.Id} {e.Message}") { Id = command.Id, DeviceId = _bleDevice.DeviceId };
                return await Task.FromResult((ResponseBase)response);
            }
        }

        /// <summary>
        /// Command dispatcher callback to handle <see cref="ForgetServicesCommand"/>s.
        /// </summary>
        /// <param name="command">The incoming <see cref="ForgetServicesCommand"/>.</param>
        /// <returns>The <see cref="ResponseBase"/> response.</returns>
        private async Task<ResponseBase> ForgetServices(ForgetServicesCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                await _bleDevice.ForgetServices();
                lock (_servicesLock)
                {
                    foreach (var service in _services)
                    {
                        service.Value.Dispose();
                    }
                    _services.Clear();
                }
                return new BleEvents.ForgetServicesResponse { DeviceId = _bleDevice.DeviceId, Id = command.Id };
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling ForgetServices command with id {command.Id}: {e.Message}");
                var response = new BleEvents.ForgetServicesResponse(error: ResponseErrors.InternalServerError, errorMessage: $"Error handing ForgetServices command with id {command.Id} {e.Message}") { Id = command.Id, DeviceId = _bleDevice.DeviceId };
                return await Task.FromResult((ResponseBase)response);
            }
        }

        /// <summary>
        /// Command dispatcher callback to handle <see cref="NegotiateMtuSizeCommand"/>s.
        /// </summary>
        /// <param name="command">The incoming <see cref="NegotiateMtuSizeCommand"/>.</param>
        /// <returns>The <see cref="ResponseBase"/> response.</returns>
        private async Task<ResponseBase> NegotiateMtuSize(NegotiateMtuSizeCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);
            try
            {
                await _bleDevice.NegotiateMtu();
                return new NegotiateMtuSizeResponse { DeviceId = _bleDevice.DeviceId, MtuSize = _bleDevice.MtuSize, Id = command.Id };
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occurred while handling NegotiateMtuSize command with id {command.Id}: {e.Message}");
                var response = new NegotiateMtuSizeResponse(error: ResponseErrors.InternalServerError, errorMessage: $"Error handing NegotiateMtuSize command with id {command.Id} {e.Message}") { Id = command.Id };
                return await Task.FromResult((ResponseBase)response);
            }
        }
        
        /// <summary>
        /// Event handler for the Disconnected event.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args.</param>
        private async void BleDeviceOnDisconnected(object sender, DisconnectedEventArgs e)
        {
            var @event = new BleEvents.DisconnectedEvent(_bleDevice.DeviceId, e.Reason);
            await SendEventAsync(@event);
        }

        /// <summary>
        /// Event handler for the StateChanged event.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args.</param>
        private async void BleDeviceOnStateChanged(object sender, StateChangeEventArgs e)
        {
            var @event = new BleEvents.StateChangedEvent(_bleDevice.DeviceId, e.OldState, e.NewState);
            await SendEventAsync(@event);
        }

        /// <summary>
        /// Event handler for the SignalStrengthChanged event.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args.</param>
        private async void BleDeviceOnSignalStrengthChanged(object sender, SignalStrengthChangedEventArgs e)
        {
            // Only send events for qualitative change
            if (_currentSignalLevel == e.SignalStrength)
            {
                return;
            }
            _currentSignalLevel = e.SignalStrength;

            var @event = new BleEvents.SignalStrengthChangedEvent(_bleDevice.DeviceId, e.SignalStrength);
            await SendEventAsync(@event);
        }

        /// <summary>
        /// Event handler for the PacketLengthUpdate event.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args.</param>
        private async void BleDeviceOnPacketLengthUpdate(object sender, PacketLengthUpdateEventArgs e)
        {
            var @event = new BleEvents.PacketLengthUpdateEvent(_bleDevice.DeviceId, e.MaxRxOctets, e.MaxTxOctets);
            await SendEventAsync(@event);
        }

        /// <summary>
        /// Event handler for the NameChanged event.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args.</param>
        private async void BleDeviceOnNameChanged(object sender, NameChangedEventArgs e)
        {
            var @event = new BleEvents.NameChangedEvent(_bleDevice.DeviceId, e.DeviceName);
            await SendEventAsync(@event);
        }

        /// <summary>
        /// Event handler for the MtuSizeChanged event.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args.</param>
        private async void BleDeviceOnMtuSizeChanged(object sender, MtuSizeChangedEventArgs e)
        {
            var @event = new BleEvents.MtuSizeChangedEvent(_bleDevice.DeviceId, e.OldMtuSize, e.MtuSize);
            await SendEventAsync(@event);
        }

        /// <summary>
        /// Event handler for the ConnectionParameterUpdate event.
        /// </summary>
        private async void BleDeviceOnConnectionParameterUpdate(object sender, ConnectionParametersUpdateEventArgs e)
        {
            var @event = new BleEvents.ConnectionParameterUpdateEvent(_bleDevice.DeviceId, e.Latency, e.MaxConnectionIntervalMs, e.MinConnectionIntervalMs, e.SupervisionTimeoutMs);
            await SendEventAsync(@event);
        }

        /// <summary>
        /// Sends the event of an event handler; as nothing awaits the handler, a failed send is logged.
        /// </summary>
        /// <param name="event">The event.</param>
        private async Task SendEventAsync(EventBase @event)
        {
            try
            {
                await _remoteChannelPeripheralRouter.SendAsync(@event);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error sending {@event.GetType().Name}: {e.Message}.");
            }
        }
    }
}
