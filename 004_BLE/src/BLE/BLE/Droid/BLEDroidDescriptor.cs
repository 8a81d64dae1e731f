/*
 * Wraps an Android GATT descriptor, exposing the characteristic wrapper that owns it and its UUID,
 * which is parsed from the Java UUID's string form on each access.
 */
using System;
using Android.Bluetooth;

namespace BLE.Droid
{
    class BLEDroidDescriptor : IBLEDescriptor
    {
        private BLEDroidCharacteristics owner;
        internal BluetoothGattDescriptor descriptor;

        internal BLEDroidDescriptor(BLEDroidCharacteristics owner, BluetoothGattDescriptor descriptor)
        {
            this.owner = owner;
            this.descriptor = descriptor;
        }

        #region IBLEDescriptor implementation
        public IBLECharacteristics Characteristic
        {
            get { return owner; }
        }

        public Guid UUID
        {
            get { return Guid.Parse(descriptor.Uuid.ToString()); }
        }

        #endregion
    }
}
