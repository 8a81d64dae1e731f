namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Internal
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Central.Master;
    using Domain.BaseClasses;
    using Domain.Peripheral;
    using Logging;

    /// <summary>
    /// Encapsulation of listeners if the EventDispatcher
    /// </summary>
    internal class EventListenerContainer
    {
        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// The listeners
        /// </summary>
        private readonly Dictionary<Type, List<EventListenerProxy>> _listeners;

        /// <summary>
        /// Dictionary lock object.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="EventListenerContainer"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public EventListenerContainer(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _listeners = new Dictionary<Type, List<EventListenerProxy>>();
        }

        /// <summary>
        /// Registers the listener.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="callback">The callback.</param>
        public void RegisterListener<T>(EventListener<T> callback) where T : EventBase
        {
            lock (_lock)
            {
                if (!_listeners.ContainsKey(typeof(T)))
                {
                    _listeners[typeof(T)] = new List<EventListenerProxy>();
                }

                _listeners[typeof(T)].Add(new EventListenerProxy(callback, new EventListener((s, e) => callback((T)e))));
            }
        }

        /// <summary>
        /// Unregisters the listener
        /// </summary>
        /// <typeparam name="T">Type of the event</typeparam>
        /// <param name="callback">The callback.</param>
        public void UnregisterListener<T>(EventListener<T> callback) where T : EventBase
        {
            lock (_lock)
            {
                if (!_listeners.ContainsKey(typeof(T)))
                {
                    _logger.Warn("EventListenerContainer.UnregisterListener: " +
                                 $"Unknown type: {typeof(T).Name})");
                    return;
                }

                var listeners = _listeners[typeof(T)];
                listeners.Remove(listeners.First(x => x.Callback.Equals(callback)));
                if (!listeners.Any())
                {
                    _listeners.Remove(typeof(T));
                }
            }
        }

        /// <summary>
        /// Determines whether there is registered listeners for the event type eventType.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <returns>
        ///   <c>true</c> if [contains key] [the specified type]; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsKey(Type eventType)
        {
            if (null == eventType)
            {
                return false;
            }

            lock (_lock)
            {
                return _listeners.ContainsKey(eventType);
            }
        }

        /// <summary>
        /// Does this container contain at least one event listener
        /// </summary>
        /// <returns></returns>
        public bool Any()
        {
            lock (_lock) { return _listeners.Any(); }
        }

        /// <summary>
        /// Gets all items of a given type.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <returns>IList&lt;EventListenerProxy&gt;.</returns>
        public IList<EventListenerProxy> this[Type eventType]
        {
            get
            {
                lock (_lock)
                {
                    List<EventListenerProxy> o;
                    return _listeners.TryGetValue(eventType, out o) ? o : null;
                }
            }
        }
    }
}
