/*
 * Declares one service of a device with its characteristics and included services, plus
 * asynchronous discovery of both, with characteristics optionally filtered by UUID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleService
    {
        Uuid Uuid { get; }

        IBleDevice Device { get; }

        IReadOnlyList<IBleCharacteristic> Characteristics { get; }

        IReadOnlyList<IBleService> IncludedServices { get; }

        Task<IEnumerable<IBleCharacteristic>> DiscoverCharacteristics(params Uuid[] uuids);

        Task<IEnumerable<IBleService>> DiscoverIncludedServices();
    }
}
