/*
 * Defines the wire messages for descriptor reads and writes. Each command adds a descriptor UUID
 * to the characteristic and service it inherits, and each has a matching response. Class names
 * serve as the "Type" tag, and write parameters default to zero bytes written with a response.
 */
using System;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDescriptor
{
    /// <summary>
    /// A command for one descriptor of a characteristic.
    /// </summary>
    public abstract class DescriptorCommandBase : CharacteristicCommandBase
    {
        public Uuid DescriptorId { get; set; }

        public override string ToString() => $"{base.ToString()}, DescriptorId={DescriptorId}";
    }

    public class ReadDescriptorCommand : DescriptorCommandBase
    {
    }

    public class WriteDescriptorParameters
    {
        /// <summary>
        /// Base64 on the wire; a packet without Value keeps this empty array.
        /// </summary>
        public byte[] Value { get; set; } = new byte[0];

        public bool WriteWithoutResponse { get; set; }
    }

    public class WriteDescriptorCommand : DescriptorCommandBase
    {
        public WriteDescriptorParameters Parameters { get; set; } = new WriteDescriptorParameters();
    }

    public class ReadDescriptorResponse : ResponseBase
    {
        public ReadDescriptorResponse()
        {
        }

        public ReadDescriptorResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        /// <summary>
        /// The bytes read; null unless set, as when the error constructor is used.
        /// </summary>
        public byte[] Value { get; set; }
    }

    public class WriteDescriptorResponse : ResponseBase
    {
        public WriteDescriptorResponse()
        {
        }

        public WriteDescriptorResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }
    }
}
