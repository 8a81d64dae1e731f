// Stand-in for Android.Bluetooth's GATT database classes (Mono.Android): the app's copy of what an instrument serves.
using System.Collections.Generic;
using System.Linq;
using Java.Util;
using Simulation;

namespace Android.Bluetooth
{
    public sealed class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(SimulatedService served)
        {
            Uuid = new UUID(served.Uuid);
            Characteristics = served.Characteristics.Select(c => new BluetoothGattCharacteristic(this, c)).ToList();
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; }
    }

    public sealed class BluetoothGattCharacteristic : Java.Lang.Object
    {
        internal readonly SimulatedCharacteristic Served;
        private byte[] _value;

        internal BluetoothGattCharacteristic(BluetoothGattService service, SimulatedCharacteristic served)
        {
            Service = service;
            Served = served;
            Uuid = new UUID(served.Uuid);
            Properties = served.Properties;
            Descriptors = served.Descriptors.Select(d => new BluetoothGattDescriptor(this, d)).ToList();
        }

        public BluetoothGattService Service { get; }

        public UUID Uuid { get; }

        public GattProperty Properties { get; }

        public IList<BluetoothGattDescriptor> Descriptors { get; }

        /// <summary>
        /// Always starts as Default here, whatever the properties; Android starts it as NoResponse
        /// when the characteristic has the write-without-response property.
        /// </summary>
        public GattWriteType WriteType { get; set; } = GattWriteType.Default;

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }
    }

    public sealed class BluetoothGattDescriptor : Java.Lang.Object
    {
        private byte[] _value;

        internal BluetoothGattDescriptor(BluetoothGattCharacteristic characteristic, System.Guid uuid)
        {
            Characteristic = characteristic;
            Uuid = new UUID(uuid);
        }

        public static IList<byte> EnableNotificationValue => new byte[] { 0x01, 0x00 };

        public static IList<byte> DisableNotificationValue => new byte[] { 0x00, 0x00 };

        public BluetoothGattCharacteristic Characteristic { get; }

        public UUID Uuid { get; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }
    }
}
