/*
 * Defines the wire messages for characteristic operations. Each command adds a characteristic UUID
 * to what ServiceCommandBase carries, some commands carry a parameter object, and each command has
 * a matching response. The serializer writes each class name as the "Type" tag, so renaming a
 * class changes the protocol.
 */
using System;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    /// <summary>
    /// A command for one characteristic of a service.
    /// </summary>
    public abstract class CharacteristicCommandBase : ServiceCommandBase
    {
        /// <summary>
        /// Read and written as the Guid text of the UUID through the serializer's Uuid converter.
        /// </summary>
        public Uuid CharacteristicId { get; set; }

        public override string ToString() => $"{base.ToString()}, CharacteristicId={CharacteristicId}";
    }

    public class ReadCharacteristicCommand : CharacteristicCommandBase
    {
    }

    public class WriteCharacteristicParameters
    {
        /// <summary>
        /// Newtonsoft writes byte arrays as base64 text; the empty default stays when a packet
        /// omits Value, so the value is null only when the JSON gives null.
        /// </summary>
        public byte[] Value { get; set; } = new byte[0];

        public bool WriteWithoutResponse { get; set; }
    }

    public class WriteCharacteristicCommand : CharacteristicCommandBase
    {
        /// <summary>
        /// Starts filled, so a command read without Parameters still has defaults: zero bytes,
        /// written with a response since WriteWithoutResponse is false.
        /// </summary>
        public WriteCharacteristicParameters Parameters { get; set; } = new WriteCharacteristicParameters();
    }

    public class SetNotificationsStatusParameters
    {
        public bool Enable { get; set; }
    }

    public class SetNotificationsStatusCommand : CharacteristicCommandBase
    {
        /// <summary>
        /// Enable defaults to false when the packet omits it.
        /// </summary>
        public SetNotificationsStatusParameters Parameters { get; set; } = new SetNotificationsStatusParameters();
    }

    public class SetIndicationsStatusParameters
    {
        public bool Enable { get; set; }
    }

    public class SetIndicationsStatusCommand : CharacteristicCommandBase
    {
        public SetIndicationsStatusParameters Parameters { get; set; } = new SetIndicationsStatusParameters();
    }

    public class DiscoverDescriptorsParameters
    {
        /// <summary>
        /// Stays empty when the packet lists no descriptor UUIDs.
        /// </summary>
        public Uuid[] DescriptorUuids { get; set; } = new Uuid[0];
    }

    public class DiscoverDescriptorsCommand : CharacteristicCommandBase
    {
        public DiscoverDescriptorsParameters Parameters { get; set; } = new DiscoverDescriptorsParameters();
    }

    public class ReadCharacteristicResponse : ResponseBase
    {
        public ReadCharacteristicResponse()
        {
        }

        /// <summary>
        /// Builds a failure answer; the caller must still set Id to the command's Id, because the
        /// router matches responses to queued commands by Id alone.
        /// </summary>
        public ReadCharacteristicResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        /// <summary>
        /// Null unless set, as in a response built with the error constructor.
        /// </summary>
        public byte[] Value { get; set; }
    }

    public class WriteCharacteristicResponse : ResponseBase
    {
        public WriteCharacteristicResponse()
        {
        }

        public WriteCharacteristicResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }
    }

    public class SetNotificationsStatusResponse : ResponseBase
    {
        public SetNotificationsStatusResponse()
        {
        }

        public SetNotificationsStatusResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }
    }

    public class SetIndicationsStatusResponse : ResponseBase
    {
        public SetIndicationsStatusResponse()
        {
        }

        public SetIndicationsStatusResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }
    }

    public class DiscoverDescriptorsResponse : ResponseBase
    {
        public DiscoverDescriptorsResponse()
        {
        }

        public DiscoverDescriptorsResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        /// <summary>
        /// The UUIDs of the descriptors found; null unless set.
        /// </summary>
        public Uuid[] Descriptors { get; set; }
    }
}
