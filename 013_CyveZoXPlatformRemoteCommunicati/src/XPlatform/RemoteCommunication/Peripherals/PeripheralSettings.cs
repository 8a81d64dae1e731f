using System;
using System.Diagnostics;

using CyveZo.XPlatform.RemoteCommunication.Domain.System;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral
{
    public class PeripheralSettings : ISystemSettings
    {
        #region Construction
        /// <summary>
        /// Creates a new instance
        /// </summary>
        public PeripheralSettings()
            :this(TimeSpan.FromSeconds(3), Debugger.IsAttached ? TimeSpan.FromSeconds(180) : TimeSpan.FromSeconds(40), false)
        {
        }

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="packetQueueCheckFrequency">A value indicating how frequently the router should check the packet queue for time outs</param>
        /// <param name="packetQueueTimeOut">The packet queue timeout</param>
        /// <param name="serializerFormatIndented">Value indicating if serialization for logging should be indented</param>
        public PeripheralSettings(TimeSpan packetQueueCheckFrequency, TimeSpan packetQueueTimeOut, bool serializerFormatIndented)
        {
            SerializerFormatIndented = serializerFormatIndented;
            PacketQueueCheckFrequency = packetQueueCheckFrequency;
            PacketQueueTimeOut = packetQueueTimeOut;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Value indicating if serialization should be formatted with indentations
        /// </summary>
        public virtual bool SerializerFormatIndented { get; }

        /// <summary>
        /// Getting an instance of property ‘PacketQueueCheckFrequency’
        /// </summary>
        /// <remarks>
        /// Default: 3 seconds
        /// </remarks>
        public virtual TimeSpan PacketQueueCheckFrequency { get; } = TimeSpan.FromSeconds(3);

        /// <summary>
        /// A value indicating how long the router should keep items in the packet queue before timing them out.
        /// In debugger mode time is increase to accommodate debugging
        /// </summary>
        /// <remarks>
        /// See <see cref="PacketQueueCheckFrequency"/> to change how frequently the check of this value is performed
        /// </remarks>
        public virtual TimeSpan PacketQueueTimeOut { get; } = Debugger.IsAttached ? TimeSpan.FromSeconds(180) : TimeSpan.FromSeconds(40);
        #endregion

        #region Public methods
        public override string ToString()
        {
            return $"{nameof(PacketQueueCheckFrequency)}: {PacketQueueCheckFrequency}, {nameof(PacketQueueTimeOut)}: {PacketQueueTimeOut}, {nameof(SerializerFormatIndented)}: {SerializerFormatIndented}";
        }
        #endregion
    }
}
