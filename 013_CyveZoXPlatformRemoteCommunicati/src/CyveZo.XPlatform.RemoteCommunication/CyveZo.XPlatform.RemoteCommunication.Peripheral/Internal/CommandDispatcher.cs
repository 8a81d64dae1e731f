namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Internal
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using Domain.BaseClasses;
    using Domain.Objects.BleCharacteristic;
    using Domain.Objects.BleDescriptor;
    using Domain.Objects.BleDevice;
    using Domain.Objects.BleService;
    using Domain.Peripheral;
    using Domain.Utility;
    using Logging;

#if !NETFX_CORE
    using Contracts.Ble;
#endif
    /// <summary>
    /// Dispatcher class. 
    /// </summary>
    internal class CommandDispatcher : ICommandDispatcher, ICommandListener
    {
        /// <summary>
        /// The listeners no identifier
        /// </summary>
        private readonly CommandListenerContainer _listenersNoId;

        /// <summary>
        /// Listeners dictionary with CombinedGuidKey as key
        /// </summary>
        private readonly Dictionary<CombinedGuidKey, CommandListenerContainer> _listenersWithId;

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandDispatcher"/> class.
        /// </summary>
        /// <param name="peripheralRouter">The peripheral router.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public CommandDispatcher(
            IRemoteChannelPeripheralRouter peripheralRouter,
            ILoggerFactory loggerFactory)
        {
            loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _logger = loggerFactory.CreateLogger("CommandDispatcher");
            _listenersNoId = new CommandListenerContainer(_logger);
            _listenersWithId = new Dictionary<CombinedGuidKey, CommandListenerContainer>();
            peripheralRouter.RegisterListener(this);
        }

        private static readonly ResponseBase[] EmptyResponse = new ResponseBase[0];

        /// <summary>
        /// Processes a central command event (if applicable).
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>Task&lt;ResponseBase&gt;.</returns>
        /// <exception cref="ArgumentNullException">command</exception>
        public async Task<IEnumerable<ResponseBase>> ProcessCommandAsync(CommandBase command)
        {
            _logger.Debug($"ProcessCommandAsync: type={command?.CommandType} : {command}");
            if (null == command)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var responses = new List<ResponseBase>();
            var handled = false;

            if (_listenersNoId.ContainsKey(command.GetType()))
            {
                responses.AddRange(await HandleSingleMessage(_listenersNoId, command, false));
                handled = true;
            }

            var deviceBaseEvent = command as DeviceCommandBase;
            if (null != deviceBaseEvent)
            {
                var descriptorCommandBase = deviceBaseEvent as DescriptorCommandBase;
                if (null != descriptorCommandBase)
                {
                    responses.AddRange(await HandleDescriptorMessage(descriptorCommandBase, handled));
                }
                else
                {
                    var characteristicCommandBase = deviceBaseEvent as CharacteristicCommandBase;
                    if (null != characteristicCommandBase)
                    {
                        responses.AddRange(await HandleCharacteristicMessage(characteristicCommandBase, handled));
                    }
                    else
                    {
                        var serviceCommand = deviceBaseEvent as ServiceCommandBase;
                        if (null != serviceCommand)
                        {
                            responses.AddRange(await HandleServiceMessage(serviceCommand, handled));
                        }
                        else
                        {
                            responses.AddRange(await HandleDeviceMessage(deviceBaseEvent, handled));
                        }
                    }
                }
                handled = true;
            }

            if (!handled)
            {
                _logger.Error($"ProcessCommandAsync: Received command '{command.CommandType}' with no listener");
                return EmptyResponse;
            }
            return responses;
        }

        /// <summary>
        /// Handles the device event.
        /// </summary>
        /// <param name="deviceBaseEvent">The device base event.</param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        /// <returns>Task&lt;ResponseBase&gt;.</returns>
        private async Task<IEnumerable<ResponseBase>> HandleDeviceMessage(DeviceCommandBase deviceBaseEvent,
            bool handled)
        {
            var deviceId = deviceBaseEvent.DeviceId;
            var key = CombinedGuidKey.DeviceKey(deviceId);
            return await HandleCombinedMessage(key, deviceId, deviceBaseEvent, handled);
        }

        /// <summary>
        /// Handles the service event.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        /// <returns>Task&lt;ResponseBase&gt;.</returns>
        private async Task<IEnumerable<ResponseBase>> HandleServiceMessage(ServiceCommandBase command,
            bool handled)
        {
            var deviceId = command.DeviceId;
            var key = CombinedGuidKey.ServiceKey(deviceId, command.ServiceId);
            return await HandleCombinedMessage(key, deviceId, command, handled);
        }

        /// <summary>
        /// Handles the characteristic event.
        /// </summary>
        /// <param name="characteristicCommand"></param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        /// <returns>Task&lt;ResponseBase&gt;.</returns>
        private async Task<IEnumerable<ResponseBase>> HandleCharacteristicMessage(CharacteristicCommandBase characteristicCommand,
            bool handled)
        {
            var deviceId = characteristicCommand.DeviceId;
            var key = CombinedGuidKey.CharacteristicKey(deviceId, characteristicCommand.ServiceId,
                characteristicCommand.CharacteristicId);
            return await HandleCombinedMessage(key, deviceId, characteristicCommand, handled);
        }

        /// <summary>
        /// Handles the descriptor event.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        /// <returns>Task&lt;ResponseBase&gt;.</returns>
        private async Task<IEnumerable<ResponseBase>> HandleDescriptorMessage(DescriptorCommandBase command,
            bool handled)
        {
            var deviceId = command.DeviceId;
            var key = CombinedGuidKey.DescriptorKey(deviceId, command.ServiceId,
                command.CharacteristicId, command.DescriptorId);
            return await HandleCombinedMessage(key, deviceId, command, handled);
        }

        /// <summary>
        /// Handles the combined message.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="commandObject">The command object.</param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        /// <returns>Task&lt;ResponseBase&gt;.</returns>
        private async Task<IEnumerable<ResponseBase>> HandleCombinedMessage(CombinedGuidKey key,
            Guid deviceId, CommandBase commandObject, bool handled)
        {
            CommandListenerContainer container;
            if (_listenersWithId.TryGetValue(key, out container))
            {
                return await HandleSingleMessage(container, commandObject, handled);
            }
            if (!handled)
            {
                _logger.Error($"Unhandled command for device '{deviceId}' received of type '{commandObject.GetType()}', key: {key}");
            }
            return EmptyResponse;
        }

        /// <summary>
        /// Handles message 
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="commandObject">The command object.</param>
        /// <param name="handled">The handled.</param>
        /// <returns>Task&lt;ResponseBase&gt;.</returns>
        private async Task<IEnumerable<ResponseBase>> HandleSingleMessage(CommandListenerContainer container,
            CommandBase commandObject, bool handled)
        {
            var responses = new List<ResponseBase>();
            var s = container[commandObject.GetType()];
            if (null != s)
            {
                try
                {
                    //Invoke all listeners of the registered type in parallel

                    responses.AddRange(await Task.WhenAll(s.Select(x =>
                        x.Dispatch(commandObject))));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex,
                        $"listener for command type '{commandObject.GetType()} with id {commandObject.Id}' threw exception: {ex.Message}");
                }
            }
            else if (!handled)
            {
                _logger.Warn(
                    $"Unhandled command received of type '{commandObject.GetType()}'");
            }
            return responses;
        }

        /// <summary>
        /// Registers the listener.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void RegisterListener<T>(CommandListener<T> callback) where T : CommandBase
        {
            _listenersNoId.RegisterListener(callback);
        }

        /// <summary>
        /// Unregisters the listener.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void UnregisterListener<T>(CommandListener<T> callback) where T : CommandBase
        {
            _listenersNoId.UnregisterListener(callback);
        }

        /// <summary>
        /// Registers the device event listener.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="callback">The callback.</param>
        public void RegisterDeviceListener<T>( IBleDevice device, CommandListener<T> callback) where T : CommandBase
        {
            RegisterListener(CombinedGuidKey.DeviceKey(device), callback);
        }

        /// <summary>
        /// Unregisters the device event listener.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="callback">The callback.</param>
        public void UnregisterDeviceListener<T>(IBleDevice device, CommandListener<T> callback) where T : CommandBase
        {
            UnregisterListener(CombinedGuidKey.DeviceKey(device), callback);
        }

        /// <summary>
        /// Registers the service event listener.
        /// </summary>
        /// <param name="service"></param>
        /// <param name="callback">The callback.</param>
        public void RegisterServiceListener<T>( IBleService service, CommandListener<T> callback) where T : CommandBase
        {
            RegisterListener(CombinedGuidKey.ServiceKey(service), callback);
        }

        /// <summary>
        /// Unregisters the service event listener.
        /// </summary>
        /// <param name="service"></param>
        /// <param name="callback">The callback.</param>
        public void UnregisterServiceListener<T>( IBleService service, CommandListener<T> callback) where T : CommandBase
        {
            UnregisterListener(CombinedGuidKey.ServiceKey(service), callback);
        }

        /// <summary>
        /// Registers the characteristic event listener.
        /// </summary>
        /// <param name="characteristic"></param>
        /// <param name="callback">The callback.</param>
        public void RegisterCharacteristicListener<T>( IBleCharacteristic characteristic,
            CommandListener<T> callback) where T : CommandBase
        {
            RegisterListener(CombinedGuidKey.CharacteristicKey(characteristic), callback);
        }

        /// <summary>
        /// Unregisters the characteristic command listener.
        /// </summary>
        /// <param name="characteristic"></param>
        /// <param name="callback">The callback.</param>
        public void UnregisterCharacteristicListener<T>( IBleCharacteristic characteristic,
            CommandListener<T> callback) where T : CommandBase
        {
            UnregisterListener(CombinedGuidKey.CharacteristicKey(characteristic), callback);
        }

        /// <summary>
        /// Registers the descriptor event listener.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <param name="callback">The callback.</param>
        public void RegisterDescriptorListener<T>( IBleDescriptor descriptor,
            CommandListener<T> callback) where T : CommandBase
        {
            RegisterListener(CombinedGuidKey.DescriptorKey(descriptor), callback);
        }

        /// <summary>
        /// Unregisters the descriptor command listener.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <param name="callback">The callback.</param>
        public void UnregisterDescriptorListener<T>( IBleDescriptor descriptor,
            CommandListener<T> callback) where T : CommandBase
        {
            UnregisterListener(CombinedGuidKey.DescriptorKey(descriptor), callback);
        }

        /// <summary>
        /// Registers the listener with a key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key.</param>
        /// <param name="callback">The callback.</param>
        private void RegisterListener<T>(CombinedGuidKey key, CommandListener<T> callback) where T : CommandBase
        {
            if (!_listenersWithId.ContainsKey(key))
            {
                _listenersWithId[key] = new CommandListenerContainer(_logger);
            }

            _listenersWithId[key].RegisterListener(callback);
        }

        /// <summary>
        /// Unregisters the listener with a key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key.</param>
        /// <param name="callback">The callback.</param>
        private void UnregisterListener<T>(CombinedGuidKey key, CommandListener<T> callback) where T : CommandBase
        {
            if (!_listenersWithId.ContainsKey(key))
            {
                _logger.Error($"Unable to identify listener with Key={key}");
                return;
            }
            var listenersWithId = _listenersWithId[key];
            listenersWithId.UnregisterListener(callback);
            if (!listenersWithId.Any())
            {
                _listenersWithId.Remove(key);
            }
        }
    }
}
