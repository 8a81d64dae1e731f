namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Internal
{
    using global::System;
    using global::System.Diagnostics;
    using global::System.Threading.Tasks;
    using Domain.BaseClasses;

    /// <summary>
    /// Proxy class to enable event callbacks of generic type.
    /// </summary>
    internal class EventListenerProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventListenerProxy"/> class.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="listener">The listener.</param>
        /// <exception cref="ArgumentNullException">callback
        /// or
        /// listener</exception>
        [DebuggerStepThrough]
        public EventListenerProxy(object callback, EventListener listener)
        {
            // The callback is held untyped and only exposed; events are delivered through the
            // listener.
            Callback = callback ?? throw new ArgumentNullException(nameof(callback));
            _listener = listener ?? throw new ArgumentNullException(nameof(listener));
        }

        /// <summary>
        /// Gets the callback.
        /// </summary>
        /// <value>The callback.</value>
        public object Callback { get; }

        /// <summary>
        /// Dispatches the specified event base.
        /// </summary>
        /// <param name="eventBase">The event base.</param>
        /// <exception cref="ArgumentNullException">eventBase</exception>
        [DebuggerStepThrough]
        public async Task Dispatch(EventBase eventBase)
        {
            // A null event is rejected here and never reaches the listener.
            if (null == eventBase)
            {
                throw new ArgumentNullException(nameof(eventBase));                
            }

            // The listener always gets null as its first argument; only the event carries data.
            await _listener(null, eventBase);
        }

        /// <summary>
        /// The listener
        /// </summary>
        private readonly EventListener _listener;
    }
}
