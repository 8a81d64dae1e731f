/*
 * Wraps one platform characteristic behind the IBleCharacteristic contract for its owning
 * XBLEService. Flags, data and UUID are read straight from the wrapped object. Reads, writes,
 * descriptor discovery, notification toggling and change callbacks run through the Invoker of the
 * XBLEManager, reached via service, device and manager. A platform BLEDeviceDisconnectedException
 * is rethrown as NotConnectedException, and any other BLEDeviceException as BleCommandException. A
 * flag tracks notifications and decides whether the change handler is subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Exceptions;

namespace BLE.XPlatform.RemoteCommunication
{
    internal class XBLECharacteristic : IBleCharacteristic
    {
        readonly XBLEService owner;
        readonly IBLECharacteristics characteristic;
        /// <summary>
        /// Cache filled by DiscoverDescriptors; entries are only added, at most one per UUID, and
        /// never removed.
        /// </summary>
        List<IBleDescriptor> descriptors = new List<IBleDescriptor>();

        /// <summary>
        /// Kept in step with the OnCharacteristicChanged subscription, so the handler is attached
        /// at most once.
        /// </summary>
        bool notificationEnabled;
        bool indicationsEnabled;

        public XBLECharacteristic(XBLEService aOwner, IBLECharacteristics aCharacteristic)
        {
            owner = aOwner;
            characteristic = aCharacteristic;
        }

        public Uuid Uuid => new Uuid(characteristic.UUID);

        public IReadOnlyCollection<byte> Value => characteristic.Data;

        public IBleService Service => owner;
        public IReadOnlyList<IBleDescriptor> Descriptors => descriptors;

        public bool CanRead => characteristic.Properties.HasFlag(BLEProperty.Read);
        public bool CanWrite => characteristic.Properties.HasFlag(BLEProperty.Write);
        public bool CanWriteWithoutResponse => characteristic.Properties.HasFlag(BLEProperty.WriteWithoutResponse);
        public bool CanNotify => characteristic.Properties.HasFlag(BLEProperty.Notify);
        public bool CanIndicate => false;

        public bool NotificationsEnabled => notificationEnabled;
        public bool IndicationsEnabled => indicationsEnabled;
        public CharProperties Properties => characteristic.Properties.ToCharProperties();
        
        public event EventHandler<NotificationReceivedEventArgs> NotificationReceived;
        public event EventHandler<IndicationReceivedEventArgs> IndicationReceived { add { } remove { } }

        public Task DisableIndications() => Task.FromResult<object>(null);

        public async Task DisableNotifications() => await (owner.Device.BleManager as XBLEManager).Invoker.Invoke(() =>
        {
            // Unsubscribing only while the flag is set makes repeated calls harmless and pairs
            // each removal with the earlier add.
            if (notificationEnabled)
            {
                notificationEnabled = false;
                characteristic.OnCharacteristicChanged -= Characteristic_OnCharacteristicChanged;
            }
            return Task.FromResult<object>(null);
        });

        public async Task<IEnumerable<IBleDescriptor>> DiscoverDescriptors(params Uuid[] uuids)
            => await (owner.Device.BleManager as XBLEManager).Invoker.Invoke(async () =>
            {
                try
                {
                    var list = await (characteristic.DiscoverDescriptors());

                    foreach (var element in list)
                    {
                        // Skips descriptors whose UUID is already cached, so repeated discovery
                        // creates no duplicate wrappers.
                        if (!descriptors.Any(e => element.UUID == e.Uuid.Value))
                        {
                            descriptors.Add(new XBLEDescriptor(this, element));
                        }
                    }

                    // With no UUIDs, the live cache list itself is returned; otherwise a new list
                    // holds only the matches, so asking for one absent UUID gives an empty list.
                    return uuids.Length > 0 ? descriptors.FindAll(e => uuids.Contains(e.Uuid)) : descriptors;
                }
                catch(BLEDeviceDisconnectedException ex)
                {
                    throw new NotConnectedException("Disconnected", ex);
                }
                catch (BLEDeviceException ex)
                {
                    throw new BleCommandException(ex.Message, ex);
                }
            });

        public Task EnableIndications() => Task.FromResult<object>(null);

        public async Task EnableNotifications() => await (owner.Device.BleManager as XBLEManager).Invoker.Invoke(() =>
           {
               if (!notificationEnabled)
               {
                   notificationEnabled = true;
                   characteristic.OnCharacteristicChanged += Characteristic_OnCharacteristicChanged;
               }
               return Task.FromResult<object>(null);
           });

        public async Task<byte[]> Read() => await (owner.Device.BleManager as XBLEManager).Invoker.Invoke(async () =>
        {
            try
            {
                await characteristic.Read();
                // Returns the wrapped Data once the awaited Read completes, rather than a value
                // produced by Read itself.
                return characteristic.Data;
            }
            catch(BLEDeviceDisconnectedException ex)
            {
                throw new NotConnectedException("Disconnected", ex);
            }
            catch (BLEDeviceException ex)
            {
                throw new BleCommandException(ex.Message, ex);
            }
        });

        public async Task Write(byte[] value, bool writeWithoutResponse) => await (owner.Device.BleManager as XBLEManager).Invoker.Invoke(async () =>
        {
            try
            {
                // The condition is true only when the manager is an XBLEManager whose
                // ForceWriteReliable is false. If the manager is null, !null is null and null ==
                // true is false, so the write is awaited.
                if (writeWithoutResponse && !(owner.Device.BleManager as XBLEManager)?.ForceWriteReliable == true)
                {
                    // Not awaited: errors from this write are logged by FireAndForgetSafeAsync and
                    // never reach the catch blocks below, and the method returns before the write
                    // finishes.
                    characteristic.Write(value, !writeWithoutResponse).FireAndForgetSafeAsync();
                }
                else
                {
                    await characteristic.Write(value, !writeWithoutResponse);
                }
            }
            catch(BLEDeviceDisconnectedException ex)
            {
                throw new NotConnectedException("Disconnected", ex);
            }
            catch (BLEDeviceException ex)
            {
                throw new BleCommandException(ex.Message, ex);
            }
        });

        /// <summary>
        /// Ignores the callback argument and raises the event through the Invoker, with the device
        /// as sender and the wrapped characteristic's current Data as payload.
        /// </summary>
        void Characteristic_OnCharacteristicChanged(IBLECharacteristics characteristics)
            => (owner.Device.BleManager as XBLEManager).Invoker.Invoke<object>(() =>
            {
                NotificationReceived?.Invoke(owner.Device, new NotificationReceivedEventArgs(this, Value));
                return null;
            });
    }
}
