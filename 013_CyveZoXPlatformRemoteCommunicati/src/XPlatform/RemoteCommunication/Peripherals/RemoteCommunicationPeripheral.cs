using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;
using CyveZo.XPlatform.RemoteCommunication.Peripheral.Ble;
using CyveZo.XPlatform.RemoteCommunication.Peripheral.Internal;
using CyveZo.XPlatform.RemoteCommunication.Peripheral.System.Logging;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral
{
    public sealed class RemoteCommunicationPeripheral : IRemoteCommunicationPeripheral, IDisposable
    {
        #region Private members
        private Dictionary<Type, Object> _registeredCustomInterfaces;
        private IRemoteCommunicationCustomInterfaceProvider<IRemoteCommunicationPeripheral> _customInterfaceProvider;
        private ProxyBleManager _proxyBleManager;
        private RemoteLoggerFactory _remoteLoggerFactory;
        private bool _disposed;
        #endregion

        #region Construction
        /// <summary>
        /// Constructs a new instance, WITHOUT connection to BLE interfaces
        /// </summary>
        /// <param name="channel">A concrete <see cref="IRemoteChannel"/>, used to transfer Commands, Responses and Events between Peripheral and Central</param>
        /// <param name="loggerFactory">An instance of a <see cref="ILoggerFactory"/></param>
        /// <param name="serializer">A serializer</param>
        /// <param name="settings">Settings for this Peripheral instance</param>
        /// <remarks>
        /// Use this constructor BEFORE the BLE interfaces are available
        /// When you've initialized the BLE object, use either one of the <see cref="StartAsync"/> methods to connect the BLE classes
        /// </remarks>
        public RemoteCommunicationPeripheral(IRemoteChannel channel, ILoggerFactory loggerFactory, IRemoteCommunicationSerializer serializer, ISystemSettings settings = null)
        {
            if (channel == null) throw new ArgumentNullException(nameof(channel));
            if (serializer == null) throw new ArgumentNullException(nameof(serializer));

            if (settings == null)
                settings = new DefaultPeripheralSettings();

            var multiLoggerFactory = new MultiLoggerFactory();
            if (loggerFactory != null)
                multiLoggerFactory.Add(loggerFactory);

            _remoteLoggerFactory = new RemoteLoggerFactory(LogLevel.Off);
            multiLoggerFactory.Add(_remoteLoggerFactory);

            LoggerFactory = multiLoggerFactory;

            var logger = LoggerFactory.CreateLogger("RemoteCommunicationPeripheral");
            logger.Debug("RemoteCommunicationPeripheral created");
            logger.Debug($"Running with settings\r\n\t: {settings}");

            RemoteChannelPeripheralRouter = new RemoteChannelPeripheralRouter(channel, LoggerFactory, settings, serializer);

            CommandDispatcher = new CommandDispatcher(RemoteChannelPeripheralRouter, LoggerFactory);
            CommandDispatcher.RegisterListener<GetSupportedProtocolVersionsCommand>(GetSupportedProtocolVersionsCommand);

            _remoteLoggerFactory.Initialize(CommandDispatcher, RemoteChannelPeripheralRouter);

            CommandDispatcher.RegisterListener<ResetSystemCommand>(HandleResetSystemCommand);

            EventDispatcher = new EventDispatcher(RemoteChannelPeripheralRouter, LoggerFactory);
        }

        /// <summary>
        /// Constructs a new instance, WITH connection to BLE interfaces
        /// </summary>
        /// <param name="channel">A concrete <see cref="IRemoteChannel"/>, used to transfer Commands, Responses and Events between Peripheral and Central</param>
        /// <param name="bleManager">A concrete <see cref="IBleManager"/>. Represents the BLE hardware available in the system</param>
        /// <param name="loggerFactory">An instance of a <see cref="ILoggerFactory"/></param>
        /// <param name="serializer">A serializer</param>
        /// <param name="customInterfaceProvider">If any customized interfaces are to be exposed, provide these by implementing the <see cref="IRemoteCommunicationCustomInterfaceProvider{T}"/> interface</param>
        /// <param name="settings">Settings for this Peripheral instance</param>
        public RemoteCommunicationPeripheral(IRemoteChannel channel, IBleManager bleManager, ILoggerFactory loggerFactory, IRemoteCommunicationSerializer serializer, IRemoteCommunicationCustomInterfaceProvider<IRemoteCommunicationPeripheral> customInterfaceProvider = null, ISystemSettings settings = null)
            : this(channel, loggerFactory, serializer, settings)
        {
            RegisterBleInterfaces(bleManager, customInterfaceProvider);
        }

        /// <summary>
        /// Constructs a new instance, WITH connection to BLE interfaces. Uses default JSON serializer
        /// </summary>
        /// <param name="channel">A concrete <see cref="IRemoteChannel"/>, used to transfer Commands, Responses and Events between Peripheral and Central</param>
        /// <param name="bleManager">A concrete <see cref="IBleManager"/>. Represents the BLE hardware available in the system</param>
        /// <param name="loggerFactory">An instance of a <see cref="ILoggerFactory"/></param>
        public RemoteCommunicationPeripheral(IRemoteChannel channel, IBleManager bleManager, ILoggerFactory loggerFactory)
            :this(channel, bleManager, loggerFactory, new RemoteCommunicationJsonSerializer())
        {
        }

        /// <summary>
        /// Constructs a new instance, WITHOUT connection to BLE interfaces. Uses default JSON serializer
        /// </summary>
        /// <param name="channel">A concrete <see cref="IRemoteChannel"/>, used to transfer Commands, Responses and Events between Peripheral and Central</param>
        /// <param name="loggerFactory">An instance of a <see cref="ILoggerFactory"/></param>
        /// <remarks>
        /// Use this constructor BEFORE the BLE interfaces are available
        /// When you've initialized the BLE object, use either one of the <see cref="StartAsync"/> methods to connect the BLE classes
        /// </remarks>
        public RemoteCommunicationPeripheral(IRemoteChannel channel, ILoggerFactory loggerFactory)
            :this(channel, loggerFactory, new RemoteCommunicationJsonSerializer())
        {
        }
        #endregion

        #region Public properties
        public ICommandDispatcher CommandDispatcher { get; }

        public IEventDispatcher EventDispatcher { get; }

        public IRemoteChannelPeripheralRouter RemoteChannelPeripheralRouter { get; private set; }

        public ILoggerFactory LoggerFactory { get; }

        public IBleManager BleManager { get; private set; }

        #endregion

        #region Public methods
        public Task InitializeAsync()
        {
            return ((RemoteChannelPeripheralRouter)RemoteChannelPeripheralRouter).InitializeAsync();
        }

        public Task StartAsync(IBleManager bleManager, IRemoteCommunicationCustomInterfaceProvider<IRemoteCommunicationPeripheral> customInterfaceProvider = null)
        {
            RegisterBleInterfaces(bleManager, customInterfaceProvider);

            return Task.FromResult<Object>(null);
        }

        private void RegisterBleInterfaces(IBleManager bleManager, IRemoteCommunicationCustomInterfaceProvider<IRemoteCommunicationPeripheral> customInterfaceProvider)
        {
            BleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));

            _proxyBleManager = new ProxyBleManager(bleManager, RemoteChannelPeripheralRouter, CommandDispatcher, LoggerFactory);

            _customInterfaceProvider = customInterfaceProvider;

            if (_customInterfaceProvider is IRemoteCommunicationPeripheralBleInterfacesRegisteredProvider initializingProvider)
                initializingProvider.OnBleInterfacesRegistered(bleManager, CommandDispatcher, LoggerFactory);

            _registeredCustomInterfaces = customInterfaceProvider?.GetInterfaces(this);
        }

        /// <summary>
        /// Retrieves a custom made interface by type
        /// </summary>
        /// <typeparam name="T">The type of interface to retrieve</typeparam>
        /// <returns></returns>
        public T GetByType<T>()
        {
            if (_registeredCustomInterfaces.TryGetValue(typeof(T), out var result))
                return (T)result;

            throw new ArgumentException($"Unable to find registered type={typeof(T)}");
        }
        #endregion

        #region System command handling
        internal async Task<ResponseBase> HandleResetSystemCommand(ResetSystemCommand cmd)
        {
            await ((RemoteChannelPeripheralRouter)RemoteChannelPeripheralRouter).BeginResetAsync();

            if (_proxyBleManager != null)
                await _proxyBleManager.ResetAsync();

            await ((RemoteChannelPeripheralRouter)RemoteChannelPeripheralRouter).EndResetAsync();

            return new ResetSystemResponse
            {
                Id = cmd.Id
            };
        }
        #endregion

        #region Cleanup
        public void Dispose()
        {
            if (_disposed)
                return;

            _proxyBleManager?.Dispose();

            RemoteChannelPeripheralRouter.Dispose();
            _remoteLoggerFactory.Dispose();

            RemoteChannelPeripheralRouter = null;
            _proxyBleManager = null;
            _remoteLoggerFactory = null;

            (EventDispatcher as IDisposable)?.Dispose();
            (_customInterfaceProvider as IDisposable)?.Dispose();
            _customInterfaceProvider = null;

            _disposed = true;
        }
        #endregion

        #region Protocol version
        private Task<ResponseBase> GetSupportedProtocolVersionsCommand(GetSupportedProtocolVersionsCommand args)
        {
            try
            {
                return Task.FromResult<ResponseBase>(new GetSupportedProtocolVersionsResponse
                {
                    Id = args.Id,
                    Versions = SupportedProtocolVersion.ProtocolVersion
                });
            }
            catch (Exception)
            {
                return Task.FromResult<ResponseBase>(new GetSupportedProtocolVersionsResponse(ResponseErrors.OtherError, "Failed to get supported protocols {command.Id} {ex.Message}")
                {
                    Id = args.Id
                });
            }
        }
        #endregion
    }
}
