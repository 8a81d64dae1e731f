using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BLE
{
    /// <summary>
    /// Service.
    /// </summary>
    public class BLEService : IBLEService
    {
        /// <summary>
        /// The service UUID.
        /// </summary>
        /// <value>The Service UUID.</value>
        public Guid UUID { get; private set; }

        /// <summary>
        /// Gets the characteristics.
        /// </summary>
        /// <value>The characteristics.</value>
        public List<IBLECharacteristics> Characteristics { get; private set; }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        public IBLEDevice Device
        {
          get
            {
                return null;
            }
        }

        public BLEService(Guid guid, string name = null, params BLECharacteristics[] characteristics)
        {
            UUID = guid;
            Name = name ?? guid.ToString();

            foreach (var characteristic in characteristics)
            {
                characteristic.Service = this;
            }

            Characteristics = new List<IBLECharacteristics>(characteristics);
        }

        /// <summary>
        /// Discovers the characteristics.
        /// </summary>
        /// <returns>The characteristics.</returns>
        /// <param name="characteristicsUUID"></param>
        public Task<List<IBLECharacteristics>> DiscoverCharacteristics(List<Guid> characteristicsUUID = null)
        {
            var result = new List<IBLECharacteristics>();

            foreach (var c in Characteristics)
            {
                        if (characteristicsUUID == null || characteristicsUUID.Contains(c.UUID))
                            result.Add(c);
                    }

            return Task.FromResult(result);
        }
    }
}
