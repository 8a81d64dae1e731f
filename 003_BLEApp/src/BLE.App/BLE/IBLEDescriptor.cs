/*
 * Minimal descriptor contract: a UUID plus a link back to its characteristic.
 */
using System;
namespace BLE
{

    public interface IBLEDescriptor
    {
        IBLECharacteristics Characteristic { get; }

        Guid UUID { get; }
    }
}
