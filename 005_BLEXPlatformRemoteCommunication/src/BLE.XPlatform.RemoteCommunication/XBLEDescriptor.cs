/*
 * Wraps a platform descriptor for the contract interface and keeps its parent characteristic; only
 * the UUID comes from the wrapped object.
 */
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BLE.XPlatform.RemoteCommunication
{
    internal class XBLEDescriptor : IBleDescriptor
    {
        readonly XBLECharacteristic owner;
        readonly IBLEDescriptor descriptor;

        public XBLEDescriptor(XBLECharacteristic aOwner, IBLEDescriptor aDescriptor)
        {
            owner = aOwner;
            descriptor = aDescriptor;
        }

        public Uuid Uuid => new Uuid(descriptor.UUID);

        public IReadOnlyCollection<byte> Value => new byte[0];

        public IBleCharacteristic Characteristic => owner;

        /// <summary>
        /// Returns a new one-byte array, and Value returns an empty one, without touching the
        /// wrapped descriptor; Write completes at once.
        /// </summary>
        public Task<byte[]> Read()  => Task.FromResult(new byte[1]);

        public Task Write(byte[] value, bool writeWithoutResponse) => Task.FromResult<object>(null);
    }
}
