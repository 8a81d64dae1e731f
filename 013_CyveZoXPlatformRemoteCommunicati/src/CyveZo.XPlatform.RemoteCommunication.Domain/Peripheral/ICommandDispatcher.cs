/*
 * Declares how command listeners are registered per command type, either for the type alone or
 * scoped to one device, service, characteristic or descriptor. Each Register method has an
 * Unregister counterpart that takes the same target and callback, so a listener is removed with
 * the same pair it was added with.
 */
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral
{
    /// <summary>
    /// Hands each command from the Central to the listeners registered for its type (and its device, service,
    /// characteristic or descriptor).
    /// </summary>
    public interface ICommandDispatcher
    {
        /// <summary>
        /// Registers for T with no target object, unlike the scoped variants below.
        /// </summary>
        void RegisterListener<T>(CommandListener<T> callback) where T : CommandBase;

        void UnregisterListener<T>(CommandListener<T> callback) where T : CommandBase;

        /// <summary>
        /// The scoped variants tie the callback to one BLE object, from a device down to a
        /// descriptor.
        /// </summary>
        void RegisterDeviceListener<T>(IBleDevice device, CommandListener<T> callback) where T : CommandBase;

        void UnregisterDeviceListener<T>(IBleDevice device, CommandListener<T> callback) where T : CommandBase;

        void RegisterServiceListener<T>(IBleService service, CommandListener<T> callback) where T : CommandBase;

        void UnregisterServiceListener<T>(IBleService service, CommandListener<T> callback) where T : CommandBase;

        void RegisterCharacteristicListener<T>(IBleCharacteristic characteristic, CommandListener<T> callback) where T : CommandBase;

        void UnregisterCharacteristicListener<T>(IBleCharacteristic characteristic, CommandListener<T> callback) where T : CommandBase;

        void RegisterDescriptorListener<T>(IBleDescriptor descriptor, CommandListener<T> callback) where T : CommandBase;

        void UnregisterDescriptorListener<T>(IBleDescriptor descriptor, CommandListener<T> callback) where T : CommandBase;
    }
}
