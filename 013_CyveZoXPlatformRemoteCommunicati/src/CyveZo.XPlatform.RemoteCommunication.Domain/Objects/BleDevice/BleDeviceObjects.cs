/*
 * Defines the wire messages for device-level work: commands that name a device by Guid, a response
 * for each, and events sent without any command when something about a device changes.
 * Parameterless commands such as ConnectCommand carry only Id and DeviceId, and the class name
 * alone says what to do. Every response here echoes DeviceId, so an answer can be tied to a device
 * as well as to its command Id. Events keep their values in get-only properties filled by a
 * constructor, which Newtonsoft also uses to read them.
 */
using System;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    /// <summary>
    /// A command for one device.
    /// </summary>
    public abstract class DeviceCommandBase : CommandBase
    {
        /// <summary>
        /// A Guid that identifies the device, while service, characteristic and descriptor ids are
        /// Uuid values.
        /// </summary>
        public Guid DeviceId { get; set; }

        public override string ToString() => $"{base.ToString()}, DeviceId={DeviceId}";
    }

    public class ConnectCommand : DeviceCommandBase
    {
    }

    public class DisconnectCommand : DeviceCommandBase
    {
    }

    public class GetNameCommand : DeviceCommandBase
    {
    }

    public class GetStateCommand : DeviceCommandBase
    {
    }

    public class GetRssiCommand : DeviceCommandBase
    {
    }

    public class GetMtuSizeCommand : DeviceCommandBase
    {
    }

    public class NegotiateMtuSizeCommand : DeviceCommandBase
    {
    }

    public class ForgetServicesCommand : DeviceCommandBase
    {
    }

    public class DiscoverServicesParameters
    {
        public Uuid[] ServiceIds { get; set; } = new Uuid[0];
    }

    public class DiscoverServicesCommand : DeviceCommandBase
    {
        /// <summary>
        /// A command read without Parameters keeps an empty ServiceIds array.
        /// </summary>
        public DiscoverServicesParameters Parameters { get; set; } = new DiscoverServicesParameters();
    }

    public class UpdatePacketLengthParameters
    {
        /// <summary>
        /// No range is enforced here; any int read from the JSON is kept.
        /// </summary>
        public int RequestedLength { get; set; }
    }

    public class UpdatePacketLengthCommand : DeviceCommandBase
    {
        public UpdatePacketLengthParameters Parameters { get; set; } = new UpdatePacketLengthParameters();
    }

    public class ConnectResponse : ResponseBase
    {
        public ConnectResponse()
        {
        }

        /// <summary>
        /// The error constructor leaves DeviceId at its default, so the caller sets it along with
        /// Id if the answer should name the device.
        /// </summary>
        public ConnectResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }
    }

    public class DisconnectResponse : ResponseBase
    {
        public DisconnectResponse()
        {
        }

        public DisconnectResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }
    }

    public class DiscoverServicesResponse : ResponseBase
    {
        public DiscoverServicesResponse()
        {
        }

        public DiscoverServicesResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }

        /// <summary>
        /// The UUIDs of the services found; null unless set.
        /// </summary>
        public Uuid[] Services { get; set; }
    }

    public class GetNameResponse : ResponseBase
    {
        public GetNameResponse()
        {
        }

        public GetNameResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }

        public string Name { get; set; }
    }

    public class GetStateResponse : ResponseBase
    {
        public GetStateResponse()
        {
        }

        public GetStateResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }

        public DeviceState State { get; set; }
    }

    public class GetRssiResponse : ResponseBase
    {
        public GetRssiResponse()
        {
        }

        public GetRssiResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }

        /// <summary>
        /// Stays 0 in an error response, so a reader checks Error before using it.
        /// </summary>
        public int Rssi { get; set; }
    }

    public class GetMtuSizeResponse : ResponseBase
    {
        public GetMtuSizeResponse()
        {
        }

        public GetMtuSizeResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }

        public int MtuSize { get; set; }
    }

    public class NegotiateMtuSizeResponse : ResponseBase
    {
        public NegotiateMtuSizeResponse()
        {
        }

        public NegotiateMtuSizeResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }

        public int MtuSize { get; set; }
    }

    public class UpdatePacketLengthResponse : ResponseBase
    {
        public UpdatePacketLengthResponse()
        {
        }

        public UpdatePacketLengthResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }
    }

    public class ForgetServicesResponse : ResponseBase
    {
        public ForgetServicesResponse()
        {
        }

        public ForgetServicesResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }
    }

    /// <summary>
    /// The device disconnected.
    /// </summary>
    public class DisconnectedEvent : EventBase
    {
        /// <summary>
        /// Newtonsoft binds JSON properties to these parameters by name, ignoring case, so
        /// "DeviceId" and "Reason" fill them when an event is read.
        /// </summary>
        public DisconnectedEvent(Guid deviceId, int reason)
        {
            DeviceId = deviceId;
            Reason = reason;
        }

        public Guid DeviceId { get; }

        public int Reason { get; }
    }

    /// <summary>
    /// The connection state of the device changed.
    /// </summary>
    public class StateChangedEvent : EventBase
    {
        /// <summary>
        /// Old state comes before new; swapping the arguments reverses the reported transition
        /// without any error.
        /// </summary>
        public StateChangedEvent(Guid deviceId, DeviceState oldState, DeviceState newState)
        {
            DeviceId = deviceId;
            OldState = oldState;
            NewState = newState;
        }

        public Guid DeviceId { get; }

        public DeviceState OldState { get; }

        public DeviceState NewState { get; }
    }

    /// <summary>
    /// The signal strength of the device changed.
    /// </summary>
    public class SignalStrengthChangedEvent : EventBase
    {
        public SignalStrengthChangedEvent(Guid deviceId, SignalStrength signalStrength)
        {
            DeviceId = deviceId;
            SignalStrength = signalStrength;
        }

        public Guid DeviceId { get; }

        public SignalStrength SignalStrength { get; }
    }

    /// <summary>
    /// The packet length of the link changed.
    /// </summary>
    public class PacketLengthUpdateEvent : EventBase
    {
        /// <summary>
        /// Rx comes before Tx; swapped arguments swap the two values on the wire without any error.
        /// </summary>
        public PacketLengthUpdateEvent(Guid deviceId, int maxRxOctets, int maxTxOctets)
        {
            DeviceId = deviceId;
            MaxRxOctets = maxRxOctets;
            MaxTxOctets = maxTxOctets;
        }

        public Guid DeviceId { get; }

        public int MaxRxOctets { get; }

        public int MaxTxOctets { get; }
    }

    /// <summary>
    /// The device has a new name.
    /// </summary>
    public class NameChangedEvent : EventBase
    {
        /// <summary>
        /// The parameter deviceName binds to the DeviceName property on read because the names
        /// differ only in case.
        /// </summary>
        public NameChangedEvent(Guid deviceId, string deviceName)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }

        public Guid DeviceId { get; }

        public string DeviceName { get; }
    }

    /// <summary>
    /// The MTU of the link changed.
    /// </summary>
    public class MtuSizeChangedEvent : EventBase
    {
        /// <summary>
        /// Old size comes first, then the new one: (id, 23, 185) reports a change from 23 to 185.
        /// </summary>
        public MtuSizeChangedEvent(Guid deviceId, int oldMtuSize, int mtuSize)
        {
            DeviceId = deviceId;
            OldMtuSize = oldMtuSize;
            MtuSize = mtuSize;
        }

        public Guid DeviceId { get; }

        public int OldMtuSize { get; }

        public int MtuSize { get; }
    }

    /// <summary>
    /// The connection parameters of the link changed.
    /// </summary>
    public class ConnectionParameterUpdateEvent : EventBase
    {
        /// <summary>
        /// The maximum interval comes before the minimum, the reverse of the property order below,
        /// so callers must pass them in this order.
        /// </summary>
        public ConnectionParameterUpdateEvent(Guid deviceId, int latency, int maxConnectionIntervalMs, int minConnectionIntervalMs, int supervisionTimeoutMs)
        {
            DeviceId = deviceId;
            Latency = latency;
            MaxConnectionIntervalMs = maxConnectionIntervalMs;
            MinConnectionIntervalMs = minConnectionIntervalMs;
            SupervisionTimeoutMs = supervisionTimeoutMs;
        }

        public Guid DeviceId { get; }

        public int Latency { get; }

        public int MaxConnectionIntervalMs { get; }

        public int MinConnectionIntervalMs { get; }

        public int SupervisionTimeoutMs { get; }
    }

    /// <summary>
    /// A characteristic of the device notified a value.
    /// </summary>
    public class NotificationReceivedEvent : EventBase
    {
        /// <summary>
        /// Only DeviceId goes through the constructor; ServiceId, CharacteristicId and Data are set
        /// afterwards, by the creator or, on reading, through their setters.
        /// </summary>
        public NotificationReceivedEvent(Guid deviceId)
        {
            DeviceId = deviceId;
        }

        public Guid DeviceId { get; }

        public Uuid ServiceId { get; set; }

        public Uuid CharacteristicId { get; set; }

        /// <summary>
        /// The notified bytes, written as base64 text; null unless set.
        /// </summary>
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// A characteristic of the device indicated a value.
    /// </summary>
    public class IndicationReceivedEvent : EventBase
    {
        /// <summary>
        /// Built like NotificationReceivedEvent; only the class name, written as the "Type" tag,
        /// tells the two apart on the wire.
        /// </summary>
        public IndicationReceivedEvent(Guid deviceId)
        {
            DeviceId = deviceId;
        }

        public Guid DeviceId { get; }

        public Uuid ServiceId { get; set; }

        public Uuid CharacteristicId { get; set; }

        public byte[] Data { get; set; }
    }
}
