/*
 * Extension helpers on IBLEService that find one characteristic by UUID and read its bytes, giving
 * null when the service or the characteristic is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BLE;

namespace CyveZo.App.BLE.Extensions
{
    public static class IBLEServiceExtensions
    {
        public static async Task<IBLECharacteristics> DiscoverCharacteristic(this IBLEService service, Guid characteristicsUUID)
        {
            if (service == null) return null;

            var characteristics = await service.DiscoverCharacteristics(new List<Guid>() {characteristicsUUID});

            return characteristics.FirstOrDefault();
        }

        public static async Task<byte[]> ReadBytes(this IBLEService service, Guid characteristicsGuid)
        {
            var characteristic = await DiscoverCharacteristic(service, characteristicsGuid);
            if (characteristic == null)
            {
                return null;
            }

            // The status returned by Read is not checked, so the bytes returned are whatever Data
            // holds after the call.
            await characteristic.Read();
            return characteristic.Data;
        }
    }
}
