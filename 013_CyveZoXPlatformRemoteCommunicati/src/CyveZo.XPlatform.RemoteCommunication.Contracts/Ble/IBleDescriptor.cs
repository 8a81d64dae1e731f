/*
 * Declares a BLE descriptor: its UUID, cached value, owning characteristic, and asynchronous reads
 * and writes of raw bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleDescriptor
    {
        Uuid Uuid { get; }

        IReadOnlyCollection<byte> Value { get; }

        IBleCharacteristic Characteristic { get; }

        Task<byte[]> Read();

        Task Write(byte[] value, bool writeWithoutResponse);
    }
}
