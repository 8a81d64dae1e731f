namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Internal
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Domain.BaseClasses;
    using Domain.Peripheral;
    using Logging;

    /// <summary>
    /// Encapsulation of listeners if the CommandDispatcher
    /// </summary>
    internal class CommandListenerContainer
    {
        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// The listeners
        /// </summary>
        private readonly Dictionary<Type, List<CommandListenerProxy>> _listeners;

        /// <summary>
        /// Dictionary lock object.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandListenerContainer"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public CommandListenerContainer(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _listeners = new Dictionary<Type, List<CommandListenerProxy>>();
        }

        /// <summary>
        /// Registers command listener of a given type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="callback"></param>
        public void RegisterListener<T>(CommandListener<T> callback) where T : CommandBase
        {
            lock (_lock)
            {
                if (!_listeners.ContainsKey(typeof (T)))
                {
                    _listeners[typeof (T)] = new List<CommandListenerProxy>();
                }

                _listeners[typeof (T)].Add(new CommandListenerProxy(callback, new CommandListener((s, e) => callback((T) e))));
            }
        }

        /// <summary>
        /// Unregisters the command listener of type T
        /// </summary>
        /// <typeparam name="T">type of command</typeparam>
        /// <param name="callback">The callback.</param>
        public void UnregisterListener<T>(CommandListener<T> callback) where T : CommandBase
        {
            lock (_lock)
            {
                if (!_listeners.ContainsKey(typeof (T)))
                {
                    _logger.Warn("CommandListenerContainer.UnregisterListener: " +
                                 $"Unknown type: {typeof(T).Name})");
                    return;
                }

                var listeners = _listeners[typeof (T)];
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
        /// Does this container contain at least one command listener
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
        /// <returns>IList&lt;CommandListenerProxy&gt;.</returns>
        public IList<CommandListenerProxy> this[Type eventType]
        {
            get
            {
                lock (_lock)
                {
                    List<CommandListenerProxy> o;
                    return _listeners.TryGetValue(eventType, out o) ? o : null;
                }
            }
        }
    }
}
