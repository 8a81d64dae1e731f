// Stand-in for Android.Bluetooth's GATT client (Mono.Android): each operation reaches the simulated instrument and is
// answered by exactly one callback, on the Bluetooth thread, with the status the instrument gave.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Simulation;

namespace Android.Bluetooth
{
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        private const int ConnectionDelayMs = 20;
        private readonly BluetoothGattCallback _callback;
        private readonly List<BluetoothGattService> _services = new List<BluetoothGattService>();
        private readonly HashSet<BluetoothGattCharacteristic> _notifying = new HashSet<BluetoothGattCharacteristic>();
        private SimulatedInstrument _peer;

        internal BluetoothGatt(Android.Content.Context context, BluetoothDevice device, BluetoothGattCallback callback, bool autoConnect)
        {
            Context = context;
            Device = device;
            _callback = callback;
            AutoConnect = autoConnect;
        }

        public BluetoothDevice Device { get; }

        /// <summary>
        /// The stub hands out its live list, which DiscoverServices clears and refills, whereas
        /// Android's Services returns a new list on each call.
        /// </summary>
        public IList<BluetoothGattService> Services => _services;

        internal Android.Content.Context Context { get; }
        internal bool AutoConnect { get; }
        internal bool Closed { get; private set; }
        internal bool Waiting { get; private set; }
        internal ProfileState ConnectionState { get; private set; } = ProfileState.Disconnected;

        /// <summary>
        /// Connects when the instrument is in range; an automatic connection otherwise waits for it to come,
        /// a direct one fails with Android's GATT error.
        /// </summary>
        public bool Connect()
        {
            if (Closed || ConnectionState == ProfileState.Connected)
            {
                return false;
            }
            Waiting = false;
            ConnectionState = ProfileState.Connecting;
            Task.Delay(ConnectionDelayMs).ContinueWith(_ => BluetoothAdapter.Stack.Post(() =>
            {
                if (Closed || ConnectionState != ProfileState.Connecting)
                {
                    return;
                }
                var instrument = SimulatedInstrument.Find(Device.Address);
                if (instrument == null || BluetoothAdapter.DefaultAdapter.State != State.On)
                {
                    ConnectionState = ProfileState.Disconnected;
                    Waiting = AutoConnect;
                    if (!AutoConnect)
                    {
                        _callback.OnConnectionStateChange(this, GattStatus.Error, ProfileState.Disconnected);
                    }
                    return;
                }
                _peer = instrument;
                instrument.Connected(this);
                ConnectionState = ProfileState.Connected;
                _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            }));
            return true;
        }

        public void Disconnect()
        {
            if (ConnectionState == ProfileState.Disconnected)
            {
                Waiting = false;
                return;
            }
            Drop();
            Answer(c => c.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        public void Close()
        {
            Drop();
            Closed = true;
        }

        /// <summary>The link broke (the instrument went away or the phone's Bluetooth went off).</summary>
        internal void LinkLost(GattStatus status)
        {
            if (ConnectionState == ProfileState.Disconnected)
            {
                return;
            }
            Drop();
            Waiting = AutoConnect;
            Answer(c => c.OnConnectionStateChange(this, status, ProfileState.Disconnected));
        }

        private void Drop()
        {
            _peer?.Disconnected(this);
            _peer = null;
            ConnectionState = ProfileState.Disconnected;
            lock (_notifying)
            {
                _notifying.Clear();
            }
        }

        public bool DiscoverServices()
        {
            var peer = _peer;
            if (peer == null)
            {
                return false;
            }
            lock (_services)
            {
                _services.Clear();
                _services.AddRange(peer.Services.Select(s => new BluetoothGattService(s)));
            }
            Answer(c => c.OnServicesDiscovered(this, GattStatus.Success));
            return true;
        }

        /// <summary>
        /// The stub reads whatever the characteristic's properties say and takes a new request
        /// while another is still unanswered, whereas Android returns false when the Read property
        /// is missing or a GATT operation is pending.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var peer = _peer;
            if (peer == null)
            {
                return false;
            }
            var status = peer.Read(characteristic.Served, out var value);
            if (status == GattStatus.Success)
            {
                characteristic.SetValue(value);
            }
            Answer(c => c.OnCharacteristicRead(this, characteristic, status));
            return true;
        }

        /// <summary>
        /// The write likewise goes ahead here without checking the write properties or a pending
        /// operation, whereas Android returns false in either case.
        /// </summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var peer = _peer;
            if (peer == null)
            {
                return false;
            }
            var value = characteristic.GetValue() ?? new byte[0];
            var status = peer.Write(characteristic.Served, value);
            if (status == GattStatus.Success)
            {
                peer.Written(characteristic.Served, value);
            }
            Answer(c => c.OnCharacteristicWrite(this, characteristic, status));
            return true;
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            lock (_notifying)
            {
                if (enable)
                {
                    _notifying.Add(characteristic);
                }
                else
                {
                    _notifying.Remove(characteristic);
                }
            }
            return true;
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            var peer = _peer;
            if (peer == null)
            {
                return false;
            }
            var status = peer.WriteDescriptor(this, descriptor.Characteristic.Served, descriptor.Uuid.Value, descriptor.GetValue());
            Answer(c => c.OnDescriptorWrite(this, descriptor, status));
            return true;
        }

        public bool RequestMtu(int mtu)
        {
            var peer = _peer;
            if (peer == null)
            {
                return false;
            }
            var negotiated = Math.Min(mtu, peer.MaxMtu);
            Answer(c => c.OnMtuChanged(this, negotiated, GattStatus.Success));
            return true;
        }

        public bool ReadRemoteRssi()
        {
            var peer = _peer;
            if (peer == null)
            {
                return false;
            }
            var rssi = peer.Rssi;
            Answer(c => c.OnReadRemoteRssi(this, rssi, GattStatus.Success));
            return true;
        }

        /// <summary>The instrument notifies a changed value: it reaches the app if the app enabled notifications on it.</summary>
        internal void Notified(SimulatedCharacteristic served, byte[] value)
        {
            BluetoothGattCharacteristic characteristic;
            lock (_notifying)
            {
                characteristic = _notifying.FirstOrDefault(c => c.Served == served);
            }
            if (characteristic != null)
            {
                // as on Android, the value is set just before its own callback: a later notification must not overwrite it first
                Answer(c =>
                {
                    characteristic.SetValue(value);
                    c.OnCharacteristicChanged(this, characteristic);
                });
            }
        }

        private void Answer(Action<BluetoothGattCallback> callback)
        {
            BluetoothAdapter.Stack.Post(() =>
            {
                if (!Closed)
                {
                    callback(_callback);
                }
            });
        }
    }
}
