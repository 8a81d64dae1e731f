namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Internal
{
    using global::System;
    using global::System.Threading.Tasks;
    using Central.Master;
    using Domain.BaseClasses;
    using Domain.Peripheral;
    using Logging;

    /// <summary>
    /// Class EventDispatcher.
    /// </summary>
    internal class EventDispatcher : IEventDispatcher, IDisposable
    {
        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// The peripheral router
        /// </summary>
        private readonly IRemoteChannelPeripheralRouter _router;

        /// <summary>
        /// The listeners no identifier
        /// </summary>
        private readonly EventListenerContainer _listenersNoId;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventDispatcher" /> class.
        /// </summary>
        /// <param name="peripheralRouter">The peripheral router.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <exception cref="ArgumentNullException">peripheralRouter</exception>
        public EventDispatcher(IRemoteChannelPeripheralRouter peripheralRouter, ILoggerFactory loggerFactory)
        {
            loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _logger = loggerFactory.CreateLogger("EventDispatcher");
            _listenersNoId = new EventListenerContainer(_logger);
            _router = peripheralRouter ?? throw new ArgumentNullException(nameof(peripheralRouter));
            _router.RegisterEventDispatcher(this);
        }

        /// <summary>
        /// Dispatches the the event.
        /// </summary>
        /// <param name="eventObject">The event object.</param>
        public async Task DispatchEvent(EventBase eventObject)
        {
            if (null == eventObject)
            {
                _logger.Error("DispatchEvent: eventObject == null");
                return;
            }

            if (_listenersNoId.ContainsKey(eventObject.GetType()))
            {
                var targets = _listenersNoId[eventObject.GetType()];
                foreach (var x in targets)
                {
                   await x.Dispatch(eventObject);
                }
            }
        }

        /// <summary>
        /// Registers the event listener.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="callback">The callback.</param>
        public void RegisterEventListener<T>(EventListener<T> callback) where T : EventBase
        {
            if (_listenersNoId.ContainsKey(typeof(T)))
            {
                _logger.Error($"Listener of type {typeof(T)} already registered");
                return;
            }

            _listenersNoId.RegisterListener(callback);
        }

        /// <summary>
        /// Unregisters the event listener.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="callback">The callback.</param>
        public void UnregisterEventListener<T>(EventListener<T> callback) where T : EventBase
        {
            _listenersNoId.UnregisterListener(callback);
        }

        /// <summary>
        /// The disposed flag to detecteredundant calls
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _router.UnregisterEventDispatcher(this);
                _disposed = true;
            }
        }
    }
}
