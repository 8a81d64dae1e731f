using System;

namespace BLE
{
    public class BLEDescriptor : IBLEDescriptor
    {
        /// <summary>
        /// Gets the characteristic.
        /// </summary>
        /// <value>The characteristic.</value>
        public IBLECharacteristics Characteristic { get; internal set; }

        /// <summary>
        /// Gets the UUID.
        /// </summary>
        /// <value>The UUID.</value>
        public Guid UUID { get; internal set; }

        public BLEDescriptor(Guid uuid)
        {
            UUID = uuid;
        }
    }
}
