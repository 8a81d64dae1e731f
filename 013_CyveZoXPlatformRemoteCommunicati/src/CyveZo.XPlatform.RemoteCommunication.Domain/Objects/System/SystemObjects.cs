/*
 * Messages for system-level exchanges between Central and Peripheral: the Peripheral's start-up
 * event, a reset command and a protocol-version handshake, each command with its response. Each
 * event and command class here overrides EventType or CommandType to build a MessageType from its
 * own class name with MessageOwner.PeripheralOnly; the responses do not.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System
{
    /// <summary>
    /// Sent by the Peripheral when it starts.
    /// </summary>
    public class PeripheralInitializedEvent : EventBase
    {
        /// <summary>
        /// A new MessageType is built on each read from the class name via nameof, so renaming the
        /// class changes the type name it reports.
        /// </summary>
        public override MessageType EventType => new MessageType(nameof(PeripheralInitializedEvent), MessageOwner.PeripheralOnly);

        /// <summary>
        /// Free text set by the Peripheral; no format is imposed here.
        /// </summary>
        public string Identification { get; set; }
    }

    /// <summary>
    /// Asks the Peripheral to drop its devices and start afresh.
    /// </summary>
    public class ResetSystemCommand : CommandBase
    {
        public override MessageType CommandType => new MessageType(nameof(ResetSystemCommand), MessageOwner.PeripheralOnly);
    }

    public class ResetSystemResponse : ResponseBase
    {
        public ResetSystemResponse()
        {
        }

        public ResetSystemResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }
    }

    /// <summary>
    /// Sends the Central's protocol versions and asks for the Peripheral's.
    /// </summary>
    public class GetSupportedProtocolVersionsCommand : CommandBase
    {
        public override MessageType CommandType => new MessageType(nameof(GetSupportedProtocolVersionsCommand), MessageOwner.PeripheralOnly);

        /// <summary>
        /// The Central's range, printed as minimum-maximum, e.g. 1-1; the response carries the
        /// Peripheral's range back in the same type.
        /// </summary>
        public ProtocolVersionInfo Versions { get; set; }
    }

    public class GetSupportedProtocolVersionsResponse : ResponseBase
    {
        public GetSupportedProtocolVersionsResponse()
        {
        }

        public GetSupportedProtocolVersionsResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public ProtocolVersionInfo Versions { get; set; }
    }
}
