/*
 * Service contract giving its UUID, name, device and characteristics. In RemoteBLEService, a null
 * or empty discovery list means all characteristics.
 */
using System;
using System.Collections.Generic;
using BLE;
using System.Threading.Tasks;
namespace BLE
{
    public interface IBLEService
    {
        Guid UUID { get; }
        string Name { get; }
        IBLEDevice Device { get; }
        List<IBLECharacteristics> Characteristics { get; }

        Task<List<IBLECharacteristics>> DiscoverCharacteristics(List<Guid> characteristicsUUID = null);
    }
}
