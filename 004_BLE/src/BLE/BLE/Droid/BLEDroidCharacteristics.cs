/*
 * Adapts an Android GATT characteristic to IBLECharacteristics. Each read and write is requested
 * from the owning device object and then awaited on a wait handle for that direction. The owner's
 * callbacks release the wait through ReadCompleted, ReadFailed, WriteCompleted, WriteFailed or
 * Disconnected. The _ready flag and the handle's Success flag then decide between returning OK and
 * throwing. The characteristic registers with the owner for updates when the first change handler
 * subscribes and unregisters when the last one leaves.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;

namespace BLE.Droid
{
    class BLEDroidCharacteristics : IBLECharacteristics
    {
        BLEDroidDevice _owner;
        private readonly BLEDroidService _service;
        internal readonly BluetoothGattCharacteristic characteristic;
        /// <summary>
        /// Starts true. It is set false by Disconnected, or by a failed read or write once the
        /// owner is no longer Connected. Nothing in this class sets it back to true, so every later
        /// call throws the disconnected exception.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// Cached bytes, replaced by the Data setter, by ReadCompleted and by a successful
        /// byte-array write.
        /// </summary>
        internal byte[] value;
        List<BLEDroidDescriptor> _descriptors = new List<BLEDroidDescriptor>();
        /// <summary>
        /// There is one handle per direction, reset at the start of each call, so overlapping calls
        /// of the same kind share one signal.
        /// </summary>
        private OutstandingWait _writeHandle = new OutstandingWait();
        private OutstandingWait _readHandle = new OutstandingWait();

        public BLEDroidCharacteristics(BLEDroidDevice owner, BLEDroidService service, BluetoothGattCharacteristic characteristic)
        {
            _owner = owner;
            _service = service;
            this.characteristic = characteristic;
            _ready = true;
            // Null and empty values both become an empty array, so the field is never null after
            // construction.
            if (characteristic.GetValue() != null && characteristic.GetValue().Length != 0)
            {
                value = characteristic.GetValue();
            }
            else
            {
                value = Array.Empty<byte>();
            }
            // Descriptor wrappers are built once here, and the Descriptors property hands out
            // copies of this list.
            foreach (var det in characteristic.Descriptors)
            {
                _descriptors.Add(new BLEDroidDescriptor(this, det));
            }
        }

        private event CharacteristicChanged onCharacteristicChanged;
        public event CharacteristicChanged OnCharacteristicChanged
        {
            add {
                onCharacteristicChanged += value;
                // Registers with the owner only on the change from zero to one handler; further
                // subscriptions just extend the delegate.
                if (onCharacteristicChanged.GetInvocationList().Length == 1)
                {
                    _owner.RegisterForUpdates(this);
                }
            }
            remove {
                onCharacteristicChanged -= value;
                // Removing the last handler leaves the delegate null, so the null check is what
                // normally triggers unregistering.
                if (onCharacteristicChanged == null || onCharacteristicChanged.GetInvocationList().Length == 0)
                {
                    _owner.UnregisterForUpdates(this);
                }
            }
        }

        /// <summary>
        /// Repeats the owner registration for the handlers already attached, without changing them;
        /// does nothing when none are attached.
        /// </summary>
        public void ReestablishNotificationIfNeeded()
        {
            if (onCharacteristicChanged != null && onCharacteristicChanged.GetInvocationList().Length != 0)
            {
                _owner.RegisterForUpdates(this);
            }
        }

        public async Task<BLEStatusCode> Write(DataToWrite dataSource, bool reliable = false)
        {
            if (_ready)
            {
                // Reset before the request so that a signal left from an earlier call cannot
                // release this wait early.
                _writeHandle.Handle.Reset();
                _owner.RequestWrite(this, dataSource, reliable);
                // The blocking WaitOne runs on a pool thread so the caller awaits instead of
                // blocking. There is no timeout, so it returns only when a callback or
                // Disconnected sets the handle.
                await Task.Run(() => { _writeHandle.Handle.WaitOne(); });
                // Checked before Success so that a lost connection is reported as the disconnected
                // exception rather than a general device error.
                if (!_ready)
                {
                    throw new BLEDeviceDisconnectedException(_owner);
                }
                if (!_writeHandle.Success)
                {
                    throw new BLEDeviceException(_owner);
                }

                return BLEStatusCode.OK;
            }
            else
            {
                throw new BLEDeviceDisconnectedException(_owner);
            }
        }

        public async Task<BLEStatusCode> Write(byte[] data, bool reliable = false)
        {
            if (_ready)
            {
                _writeHandle.Handle.Reset();
                _owner.RequestWrite(this, data, reliable);
                await Task.Run(() => { _writeHandle.Handle.WaitOne(); });
                if (!_ready)
                {
                    throw new BLEDeviceDisconnectedException(_owner);
                }
                if (!_writeHandle.Success)
                {
                    throw new BLEDeviceException(_owner);
                }

                // Only this overload updates the cache, and only after a confirmed write. It
                // assigns the field directly, so change handlers are not raised.
                value = data;
                return BLEStatusCode.OK;
            }
            else
            {
                throw new BLEDeviceDisconnectedException(_owner);
            }
        }

        public async Task<BLEStatusCode> Read()
        {
            if (_ready)
            {
                _readHandle.Handle.Reset();
                _owner.RequestRead(this);
                await Task.Run(() => { _readHandle.Handle.WaitOne(); });
                if (!_ready)
                {
                    throw new BLEDeviceDisconnectedException(_owner);
                }
                if (!_readHandle.Success)
                {
                    throw new BLEDeviceException(_owner);
                }

                // The bytes arrive through ReadCompleted, which sets Data before releasing the
                // wait, so Data is current when this returns.
                return BLEStatusCode.OK;
            }
            else
            {
                throw new BLEDeviceDisconnectedException(_owner);
            }
        }

        internal void ReadFailed()
        {
            // The characteristic stays usable only if it was ready and the owner is still
            // Connected. A read error while connected leaves _ready true; one after the link
            // dropped makes it false.
            _ready = _ready && (_owner.State == BLEDeviceState.Connected);
            _readHandle.Success = false;
            _readHandle.Handle.Set();
        }

        internal void ReadCompleted(byte[] data)
        {
            // Null and empty both store an empty array. Going through the Data setter raises
            // OnCharacteristicChanged, so subscribers also see read results, before the waiter is
            // released.
            if (data == null || data.Length == 0)
            {
                Data = Array.Empty<byte>();
            }
            else
            {
                Data = data;
            }
            _readHandle.Success = true;
            _readHandle.Handle.Set();
        }

        internal void WriteFailed()
        {
            _ready = _ready && (_owner.State == BLEDeviceState.Connected);
            _writeHandle.Success = false;
            _writeHandle.Handle.Set();
        }

        internal void WriteCompleted()
        {
            _writeHandle.Success = true;
            _writeHandle.Handle.Set();
        }

        internal void Disconnected()
        {
            // Handlers are dropped directly rather than through the remove accessor, so
            // UnregisterForUpdates is not called here.
            onCharacteristicChanged = null;
            _ready = false;
            _writeHandle.Success = false;
            _readHandle.Success = false;
            // Both handles are set so any pending Read or Write wakes, sees _ready false and
            // throws the disconnected exception.
            _readHandle.Handle.Set();
            _writeHandle.Handle.Set();
        }

        /// <summary>
        /// Descriptors are already known from construction, so this returns a completed task
        /// holding a copy of the list.
        /// </summary>
        public Task<List<IBLEDescriptor>> DiscoverDescriptors()
        {
            return Task.FromResult(Descriptors);
        }


        #region implemented abstract members of IBLECharacteristics
        public IBLEService Service
        {
            get { return _service; }
        }

        #region implemented abstract members of BLEBase
        public Guid UUID
        {
            get { return Guid.Parse(characteristic.Uuid.ToString()); }
        }

        public string Name => this.UUID.ToString();

        #endregion
        public byte[] Data
        {
            get { 
                return value ?? Array.Empty<byte>();
            }
            internal set { 
                this.value = value;
                onCharacteristicChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Maps each listed Android property bit to the matching BLEProperty flag and ignores all
        /// others. For example, Read plus Notify yields BLEProperty.Read | BLEProperty.Notify.
        /// </summary>
        public BLEProperty Properties {
            get
            {
                BLEProperty properties = BLEProperty.None;
                if ((characteristic.Properties & GattProperty.Broadcast) != 0)
                {
                    properties |= BLEProperty.Broadcast;
                }
                if ((characteristic.Properties & GattProperty.Indicate) != 0)
                {
                    properties |= BLEProperty.Indicate;
                }
                if ((characteristic.Properties & GattProperty.Notify) != 0)
                {
                    properties |= BLEProperty.Notify;
                }
                if ((characteristic.Properties & GattProperty.Read) != 0)
                {
                    properties |= BLEProperty.Read;
                }
                if ((characteristic.Properties & GattProperty.WriteNoResponse) != 0)
                {
                    properties |= BLEProperty.WriteWithoutResponse;
                }
                if ((characteristic.Properties & GattProperty.Write) != 0)
                {
                    properties |= BLEProperty.Write;
                }
                return properties;
            }
        }

        /// <summary>
        /// Returns a fresh list on each access, so callers can change it without affecting
        /// _descriptors.
        /// </summary>
        public List<IBLEDescriptor> Descriptors
        {
            get { return new List<IBLEDescriptor>(_descriptors); }
        } 
        #endregion
    }
}
