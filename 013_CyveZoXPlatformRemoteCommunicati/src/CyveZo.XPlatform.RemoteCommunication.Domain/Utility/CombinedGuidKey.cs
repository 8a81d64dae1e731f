/*
 * A value key for a BLE device or for a service, characteristic or descriptor on it, built from
 * four GUIDs, with the unused lower levels set to Guid.Empty. Factory methods take either raw ids
 * or the BLE objects and walk up from a descriptor through its characteristic and service to the
 * device to fill the slots. Equality and hash code cover all four GUIDs, so keys work in
 * dictionaries and sets.
 */
using System;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Utility
{
    /// <summary>
    /// Key of a device, or of a service, characteristic or descriptor on it.
    /// </summary>
    public sealed class CombinedGuidKey : IEquatable<CombinedGuidKey>
    {
        private readonly Guid _deviceId;
        private readonly Guid _serviceId;
        private readonly Guid _characteristicId;
        private readonly Guid _descriptorId;

        /// <summary>
        /// Private, so keys come only from the factories, which fill the slots from the device
        /// down.
        /// </summary>
        private CombinedGuidKey(Guid deviceId, Guid serviceId, Guid characteristicId, Guid descriptorId)
        {
            _deviceId = deviceId;
            _serviceId = serviceId;
            _characteristicId = characteristicId;
            _descriptorId = descriptorId;
        }

        /// <summary>
        /// A device key sets only the device slot and leaves the three lower slots as Guid.Empty.
        /// </summary>
        public static CombinedGuidKey DeviceKey(Guid deviceId) =>
            new CombinedGuidKey(deviceId, Guid.Empty, Guid.Empty, Guid.Empty);

        public static CombinedGuidKey DeviceKey(IBleDevice device) => DeviceKey(device.DeviceId);

        /// <summary>
        /// Uuid.Value supplies the GUID for each lower slot, so every level is compared as a GUID.
        /// </summary>
        public static CombinedGuidKey ServiceKey(Guid deviceId, Uuid serviceId) =>
            new CombinedGuidKey(deviceId, serviceId.Value, Guid.Empty, Guid.Empty);

        public static CombinedGuidKey ServiceKey(IBleService service) => ServiceKey(service.Device.DeviceId, service.Uuid);

        public static CombinedGuidKey CharacteristicKey(Guid deviceId, Uuid serviceId, Uuid characteristicId) =>
            new CombinedGuidKey(deviceId, serviceId.Value, characteristicId.Value, Guid.Empty);

        public static CombinedGuidKey CharacteristicKey(IBleCharacteristic characteristic) =>
            CharacteristicKey(characteristic.Service.Device.DeviceId, characteristic.Service.Uuid, characteristic.Uuid);

        public static CombinedGuidKey DescriptorKey(Guid deviceId, Uuid serviceId, Uuid characteristicId, Uuid descriptorId) =>
            new CombinedGuidKey(deviceId, serviceId.Value, characteristicId.Value, descriptorId.Value);

        /// <summary>
        /// Reads descriptor.Characteristic once, then follows Service and Device from it; a missing
        /// link on that path throws a null reference error.
        /// </summary>
        public static CombinedGuidKey DescriptorKey(IBleDescriptor descriptor)
        {
            var characteristic = descriptor.Characteristic;
            return DescriptorKey(characteristic.Service.Device.DeviceId, characteristic.Service.Uuid, characteristic.Uuid, descriptor.Uuid);
        }

        /// <summary>
        /// Null gives false; otherwise two keys are equal only when all four GUIDs match, so keys
        /// of different levels on one device differ unless the extra slots hold Guid.Empty.
        /// </summary>
        public bool Equals(CombinedGuidKey other) =>
            other != null && _deviceId == other._deviceId && _serviceId == other._serviceId &&
            _characteristicId == other._characteristicId && _descriptorId == other._descriptorId;

        public override bool Equals(object obj) => Equals(obj as CombinedGuidKey);

        /// <summary>
        /// Combines the same four fields Equals compares, so equal keys always hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(_deviceId, _serviceId, _characteristicId, _descriptorId);

        /// <summary>
        /// Prints the four GUIDs joined by slashes, device first and descriptor last.
        /// </summary>
        public override string ToString() => $"{_deviceId}/{_serviceId}/{_characteristicId}/{_descriptorId}";
    }
}
