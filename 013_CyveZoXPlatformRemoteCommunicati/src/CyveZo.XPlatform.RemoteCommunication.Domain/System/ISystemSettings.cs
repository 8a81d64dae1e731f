using System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System
{
    /// <summary>
    /// Settings of a router.
    /// </summary>
    public interface ISystemSettings
    {
        /// <summary>
        /// Whether packets written to the log are indented.
        /// </summary>
        bool SerializerFormatIndented { get; }

        /// <summary>
        /// How often the packet queue is checked for commands that waited too long.
        /// </summary>
        TimeSpan PacketQueueCheckFrequency { get; }

        /// <summary>
        /// How long a command may wait for its response.
        /// </summary>
        TimeSpan PacketQueueTimeOut { get; }
    }
}
