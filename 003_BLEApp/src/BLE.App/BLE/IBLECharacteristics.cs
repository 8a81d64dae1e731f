/*
 * Contract for one characteristic of a service, exposing its UUID, name, property flags, current
 * data and descriptors. Reads and writes are asynchronous and report a BLEStatusCode, and a write
 * takes either raw bytes or a DataToWrite delegate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BLE
{
    public interface IBLECharacteristics
    {
        IBLEService Service { get; }
        Guid UUID { get; }
        string Name { get; }

        byte[] Data { get; }

        BLEProperty Properties { get; }

        event BLE.CharacteristicChanged OnCharacteristicChanged;
        List<IBLEDescriptor> Descriptors { get; }

        Task<BLEStatusCode> Write(byte[] data, bool reliable = false);

        Task<BLEStatusCode> Write(BLE.DataToWrite dateSource, bool reliable = false);

        Task<BLEStatusCode> Read();

        Task<List<IBLEDescriptor>> DiscoverDescriptors();
    }
}
