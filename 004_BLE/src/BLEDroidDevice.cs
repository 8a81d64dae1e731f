/*
 * Wraps an Android BluetoothDevice and its BluetoothGatt connection behind IBLEDevice, turning
 * callback-driven GATT work into awaitable calls. Reads, writes, descriptor writes, MTU requests,
 * bonding and RSSI reads are pushed through the owning manager's queue with AddToQueue, and most
 * queued actions recheck the connection before touching gattDevice. Internal callbacks such as
 * OnMTUResponse, DiscoveryDone, DiscoveryFailed, BondedStateUpdated, StateChanged and OnRSSI set
 * the wait handles that the async methods block on inside Task.Run. StateChanged is where a
 * processed disconnection resets the MTU to 23, empties the queue, drops the services and releases
 * the waiting handles. DiscoverServices throws while disconnected, so Connect has to succeed
 * first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.OS;
using Common;
using System.Threading;
using Common.Logging;
using System.Linq;
using Thread = System.Threading.Thread;
using ThreadState = System.Threading.ThreadState;
using ParameterizedThreadStart = System.Threading.ParameterizedThreadStart;

namespace BLE.Droid
{
    /// <summary>
    /// Built only through the internal constructor, which takes the owning BLEDroidManager; that
    /// owner supplies the operation queue, the initial GATT connection, service discovery and the
    /// adapter state that State reads.
    /// </summary>
    class BLEDroidDevice : IBLEDevice
    {
        /// <summary>
        /// Records whether the first connection used autoConnect; after a failed service discovery,
        /// DiscoverServices only starts a reconnection when this is Auto.
        /// </summary>
        public enum ConnectionMethod
        {
            Auto,
            Direct
        }

        /// <summary>
        /// Values for WillReconnect; StateChanged only processes a state change while it is Normal,
        /// and any other value makes it log and ignore the change.
        /// </summary>
        public enum FailedReconnectState
        {
            Normal,
            WaitingForReconnect,
            InError
        }

        #region event definition

        #region DeviceNameChanged
        public event DeviceNameChanged OnDeviceNameChanged;
        #endregion

        #region DeviceStateChanged
        public event DeviceStateChanged OnDeviceStateChanged;
        #endregion

        #region RSSI Changed
        /// <summary>
        /// Private backing event; the public accessors route through the Add/Remove methods so that
        /// the first subscriber can start RSSI polling.
        /// </summary>
        private event RSSINotify onRSSIReceived;
        public event RSSINotify OnRSSIReceived
        {
            add
            {
                AddRSSINotificationListener(value);
            }
            remove
            {
                RemoveRSSINotificationListener(value);
            }
        }
        #endregion

        public event DeviceBondStateChanged OnDeviceBondStateChanged;
#endregion

        /// <summary>
        /// Both timeouts are in milliseconds, so a stalled MTU exchange or discovery releases its
        /// caller after 15 seconds instead of blocking forever.
        /// </summary>
        private const int MtuRequestWaitTimeout = 15000;
        private const int ServiceDiscoveryWaitTimeout = 15000;

        /// <summary>
        /// Set by StateChanged at the end of every processed state change; Connect and Disconnect
        /// wait on it for the outcome of their request.
        /// </summary>
        readonly ManualResetEventSlim _manualResetEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Bond, discovery and MTU handles are manual-reset, so each stays signalled until the next
        /// request resets it; StateChanged also sets them on disconnection to release any waiter.
        /// </summary>
        readonly EventWaitHandle _bondStateHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        readonly EventWaitHandle _discoverServicesHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        readonly EventWaitHandle _mtuSizeHandler = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// 23 bytes is the default ATT MTU; StateChanged puts it back whenever the device reads as
        /// disconnected.
        /// </summary>
        uint _mtuSize = 23; //MIN mtu size
        /// <summary>
        /// True only between a queued RequestMTU action running and the next OnMTUResponse, which
        /// reports it to its caller and clears it.
        /// </summary>
        bool _requestedMtu = false;
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<BLEDroidDevice>();
        /// <summary>
        /// Keyed by service UUID, filled by DiscoveryDone and cleared by StateChanged; an empty
        /// dictionary is what makes DiscoverServices run a new discovery.
        /// </summary>
        readonly Dictionary<Guid, IBLEService> _services = new Dictionary<Guid, IBLEService>();
        internal FailedReconnectState WillReconnect { get; set; } = FailedReconnectState.Normal;

        /// <summary>
        /// Last bond state reported; BondedStateUpdated compares the live BondedState against it so
        /// the event fires only on a real change.
        /// </summary>
        BLEBondState _bondedState = BLEBondState.Unknown;
        readonly BLEDroidManager _owner;
        internal readonly BluetoothDevice device;
        internal BluetoothGatt gattDevice;
        private readonly AsyncLock _openChannelLock = new AsyncLock();
        /// <summary>
        /// Replaced on each CreateBond call; cancelling it ends that call's bonding wait early.
        /// </summary>
        private CancellationTokenSource _bondingCancellationTokenSource;
        bool discoverSuccess = true;
        /// <summary>
        /// Set by Disconnect to mark an explicit teardown and cleared by Connect; while set,
        /// StateChanged closes the gatt itself and DiscoverServices does not reconnect.
        /// </summary>
        internal bool disconnected = false;
        /// <summary>
        /// Static, so it is shared by all instances and only one CreateBond body runs at a time
        /// across all devices.
        /// </summary>
        private static AsyncLock al = new AsyncLock();
        ConnectionMethod _preferredConnectionMethod = ConnectionMethod.Auto;
        /// <summary>
        /// Last state that StateChanged acted on, used to suppress repeated notifications of the
        /// same state.
        /// </summary>
        internal BLEDeviceState LastState;

        internal BLEDroidDevice(BLEDroidManager owner, BluetoothDevice device)
        {
            _owner = owner;
            this.device = device;
        }

        /// <summary>
        /// The state is checked when enqueuing and again when the queued action runs, because the
        /// link can drop in between; both failure paths call ReadFailed so the characteristic is
        /// told the read will not happen.
        /// </summary>
        internal void RequestRead(BLEDroidCharacteristics characteristic)
        {
            if (State == BLEDeviceState.Connected)
            {
                _owner.AddToQueue(this, () =>
                {
                    if (State == BLEDeviceState.Connected)
                    {
                        logger.Trace("{0} RequestRead {1}", UUID, characteristic.UUID);
                        gattDevice.ReadCharacteristic(characteristic.characteristic);
                    }
                    else
                    {
                        characteristic.ReadFailed();
                    }
                }, "RequestRead");
            }
            else
            {
                logger.Trace("{0} ReadFailed {1}", UUID, characteristic.UUID);
                characteristic.ReadFailed();
            }
        }

        /// <summary>
        /// The data delegate is only invoked when the queued action runs, so the bytes are taken at
        /// write time rather than at request time, and a disconnected device never calls it.
        /// </summary>
        internal void RequestWrite(BLEDroidCharacteristics characteristic, DataToWrite dataSource, bool reliable)
        {
            if (State == BLEDeviceState.Connected)
            {
                _owner.AddToQueue(this, () =>
                {
                    if (State == BLEDeviceState.Connected)
                    {
                        var data = dataSource();
                        characteristic.characteristic.SetValue(data);
                        // When reliable is false the characteristic keeps whatever write type it
                        // already had; only the reliable case forces Default, which is a write
                        // with response.
                        if (reliable)
                        {
                            characteristic.characteristic.WriteType = GattWriteType.Default;
                        }
                        // The hex dump is handed over as a lambda inside LogArgumentDeferred
                        // instead of being built before the call.
                        logger.Trace("{0} RequestWrite {1} {2}", UUID, characteristic.UUID, new LogArgumentDeferred((() => BitConverter.ToString(data))));
                        gattDevice.WriteCharacteristic(characteristic.characteristic);
                        // The cached value is updated right after issuing the write, without
                        // waiting for the write callback.
                        characteristic.value = data;
                    }
                    else
                    {
                        characteristic.WriteFailed();
                    }
                }, "RequestWrite 1");
            }
            else
            {
                logger.Trace("{0} WriteFailed {1}", UUID, characteristic.UUID);
                characteristic.WriteFailed();
            }
        }

        /// <summary>
        /// Same flow as the delegate overload, but with bytes fixed at request time, no trace
        /// logging and no update of characteristic.value.
        /// </summary>
        internal void RequestWrite(BLEDroidCharacteristics characteristic, byte[] data, bool reliable)
        {
            if (State == BLEDeviceState.Connected)
            {
                _owner.AddToQueue(this, () =>
                {
                    if (State == BLEDeviceState.Connected)
                    {
                        characteristic.characteristic.SetValue(data);
                        if (reliable)
                        {
                            characteristic.characteristic.WriteType = GattWriteType.Default;
                        }
                        gattDevice.WriteCharacteristic(characteristic.characteristic);
                    }
                    else
                    {
                        characteristic.WriteFailed();
                    }
                }, "RequestWrite 2");
            }
            else
            {
                characteristic.WriteFailed();
            }
        }

        /// <summary>
        /// Copies in enumeration order, for example a list {0x01, 0x00} becomes a two-byte array
        /// {0x01, 0x00}; an empty list gives an empty array.
        /// </summary>
        internal byte[] IListToBytes(IList<byte> bts)
        {
            var data = new byte[bts.Count];
            int p = 0;
            foreach (byte b in bts)
            {
                data[p++] = b;
            }
            return data;
        }

        #region notification
        /// <summary>
        /// Looks up the descriptor whose UUID equals BLEConstants.CCDescriptor; if the device is
        /// not connected, that descriptor is absent or gattDevice is null, nothing is queued and no
        /// failure is reported.
        /// </summary>
        internal void SetNotificationValue(BLEDroidCharacteristics c, IList<byte> value, bool on)
        {
            if (State == BLEDeviceState.Connected)
            {
                var de = c.Descriptors.Find((e) => { return e.UUID.Equals(BLEConstants.CCDescriptor); }) as BLEDroidDescriptor;
                if (de != null)
                { //I still don't know why it crashed sometimes
                    if (gattDevice != null)
                    {
                        _owner.AddToQueue(this, () =>
                        {
                            if (State == BLEDeviceState.Connected)
                            {
                                // The descriptor is only written when enabling the local
                                // notification routing succeeded; otherwise the queued action ends
                                // without any write.
                                if (gattDevice.SetCharacteristicNotification(c.characteristic, on))
                                {
                                    de.descriptor.SetValue(IListToBytes(value));
                                    gattDevice.WriteDescriptor(de.descriptor);
                                }
                            }
                        }, "SetNotificationValue");
                    }
                }
            }
        }
        internal void RegisterForUpdates(BLEDroidCharacteristics c)
        {
            // Passes Android's standard enable and disable byte values through to
            // SetNotificationValue.
            SetNotificationValue(c, BluetoothGattDescriptor.EnableNotificationValue, true);
        }
        internal void UnregisterForUpdates(BLEDroidCharacteristics c)
        {
            SetNotificationValue(c, BluetoothGattDescriptor.DisableNotificationValue, false);
        }
        #endregion

        #region Connection

        /// <summary>
        /// Returns at once when already connected; otherwise the first call creates the gatt
        /// through the owner and records the connection method, while later calls reuse the
        /// existing gatt.
        /// </summary>
        public async Task<BLEDeviceState> Connect(int timeout = -1, bool autoConnect = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            disconnected = false;
            if (State == BLEDeviceState.Connected)
            {
                return State;
            }
            // Reset before connecting so a signal left over from an earlier state change cannot
            // end the wait below early.
            _manualResetEvent.Reset();
            if (gattDevice == null)
            {
                PreferredConnectionMethod = autoConnect ? ConnectionMethod.Auto : ConnectionMethod.Direct;
                gattDevice = _owner.Connect(this, autoConnect);
            }
            else
            {
                gattDevice.Connect();
            }
            // Waits up to timeout milliseconds, with -1 meaning no limit; a timeout is not an
            // error, the method simply returns whatever State reads then, while cancellation
            // surfaces as an exception.
            await Task.Run(() =>
            {
                return _manualResetEvent.Wait(timeout, cancellationToken);
            }, cancellationToken);

            return State;
        }

        /// <summary>
        /// Skips the request and returns the current MTU when disconnected or when the size already
        /// matches, for example asking for 23 on a fresh link.
        /// </summary>
        public async Task<uint> RequestMTU(uint size)
        {
            if (State == BLEDeviceState.Disconnected)
            {
                return _mtuSize;
            }
            if (size == _mtuSize)
            {
                return _mtuSize;
            }
            _mtuSizeHandler.Reset();
            _owner.AddToQueue(this, () =>
            {
                _requestedMtu = true;
                _mtuSizeHandler.Reset();
                if (State == BLEDeviceState.Connected)
                {
                    logger.Trace("Requesting MTU");
                    gattDevice.RequestMtu((int)size);
                }
                else
                {
                    logger.Trace("RequestMTU not connected!");
                    _mtuSizeHandler.Set();
                }
            }, "RequestMTU");
            // OnMTUResponse sets the handle and stores the size the device granted, which can
            // differ from the request: ask for 247, get 185, and 185 is returned. On timeout the
            // old MTU is returned.
            await Task.Run(() =>
            {
                if (!_mtuSizeHandler.WaitOne(TimeSpan.FromMilliseconds(MtuRequestWaitTimeout)))
                {
                    logger.Trace("RequestMTU request timeout!");
                    // Calls PopAction with the same tag used when queueing, after the 15-second
                    // wait expired.
                    _owner.PopAction(this, "RequestMTU");
                }
            });
            return _mtuSize;
        }

        public async Task<IBLEL2CAPChannel> OpenL2CAPChannel(int psm)
        {
            throw new NotImplementedException("Use of API level 29 features not yet supported in Native SDK");
        }

        /// <summary>
        /// Stores the size even when no request from this class was outstanding, and returns
        /// whether one was, clearing that flag.
        /// </summary>
        internal bool OnMTUResponse(int size)
        {
            logger.Trace("{0} OnMTUResponse {1} -> {2}", UUID, size, _requestedMtu);
            var ret = _requestedMtu;
            _requestedMtu = false;
            _mtuSize = (uint)size;
            _mtuSizeHandler.Set();
            return ret;
        }

        public uint MTU
        {
            get
            {
                return _mtuSize;
            }
        }
        /// <summary>
        /// Completes synchronously with the same value as MTU.
        /// </summary>
        public Task<int> GetMTU()
        {
            return Task.FromResult<int>((int)_mtuSize);
        }

        /// <summary>
        /// Only the first call after Connect does any work; repeated calls just return State.
        /// </summary>
        public async Task<BLEDeviceState> Disconnect()
        {
            logger.Trace("{0} Disconnect explicit called", device.Address);
            if (!disconnected)
            {
                disconnected = true;
                if (gattDevice != null)
                {
                    // The gatt is moved into a local and the field cleared first, so State now
                    // reads Disconnected and queued actions no longer find it.
                    BluetoothGatt cacheGatt = gattDevice;
                    gattDevice = null;
                    if (State != BLEDeviceState.Disconnected)
                    {
                        _manualResetEvent.Reset();
                        cacheGatt.Disconnect();
                        await Task.Run(() =>
                        {
                            _manualResetEvent.Wait();
                        });
                    }
                    //ensure that we did actually disconnect
                    StateChanged(true);
                    cacheGatt?.Close();
                    cacheGatt = null;
                }
            }
            return State;
        }

        #endregion

        #region service discovery
        /// <summary>
        /// Wraps every service the gatt reports; a UUID already in the dictionary keeps its
        /// existing wrapper. Then marks success and releases DiscoverServices.
        /// </summary>
        internal void DiscoveryDone()
        {
            foreach (BluetoothGattService s in gattDevice.Services)
            {
                logger.Trace("{0} Adding service {1}", UUID, s.Uuid);
                BLEDroidService ss = new BLEDroidService(this, s);
                if (!_services.ContainsKey(ss.UUID))
                {
                    _services.Add(ss.UUID, ss);
                }
            }
            discoverSuccess = true;
            _discoverServicesHandle.Set();
        }
        /// <summary>
        /// Marks the failure and releases DiscoverServices; the failure is turned into an exception
        /// there.
        /// </summary>
        internal void DiscoveryFailed()
        {
            discoverSuccess = false;
            _discoverServicesHandle.Set();
        }
        #endregion

        /**
         * This empties the device cache, in actual fact this might not be a great
         * idea to use in this generic library as it is only useful for
         * failed services discovery
         */
        public async Task RefreshDeviceCache()
        {
            // Looks up a method named refresh on the gatt's Java class through reflection and
            // invokes it on a worker task; any exception, including one from a null gattDevice, is
            // logged as a warning instead of being thrown.
            try
            {
                //A bit of reflection here!

                var localMethod = gattDevice.Class.GetMethod("refresh");
                logger.Trace("Will clear");
                if (localMethod != null)
                {
                    await Task.Run(() => { localMethod.Invoke(gattDevice); }); //just run this on a task
                    logger.Trace("Cleared cache");
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, "Error clearing cache");
            }
        }

        /// <summary>
        /// The cast assumes every characteristic of every stored service is a
        /// BLEDroidCharacteristics; each one decides for itself whether to re-enable notifications.
        /// </summary>
        private void ReestablishNotification()
        {
            foreach (var s in _services)
            {
                foreach (var c in s.Value.Characteristics)
                {
                    ((BLEDroidCharacteristics)c).ReestablishNotificationIfNeeded();
                }
            }
        }

        #region Bonding
        /// <summary>
        /// The returned task completes only when the queued action ends: it starts bonding, then
        /// waits BLEConstants.BondingTimeout unless the token is cancelled earlier.
        /// </summary>
        public Task<BLEBondState> CreateBond()
        {
            TaskCompletionSource<BLEBondState> bondState = new TaskCompletionSource<BLEBondState>();
            _bondingCancellationTokenSource = new CancellationTokenSource();
            var bondingCancellationToken = _bondingCancellationTokenSource.Token;
            _owner.AddToQueue(this, async () =>
            {
                using (await al.LockAsync())
                {
                    logger.Trace("Starting bonding {0}", UUID);
                    _bondStateHandle.Reset();
                    if (device.CreateBond())
                    {
                        logger.Trace("Bonding started State {0} - {1}", State, BondedState);
                    }
                    else
                    {
                        logger.Trace("Bonding error was reported by Android");
                        // Android refused to start bonding, so the wait below is cancelled
                        // straight away and the bond state is re-published.
                        _bondingCancellationTokenSource.Cancel();
                        _bondStateHandle.Set();
                        BondedStateUpdated();
                        logger.Trace("Bonding failed State {0} - {1}", State, BondedState);
                    }
                    try
                    {
                        // Cancellation comes from the refusal above or from BondedStateUpdated
                        // seeing Bonded or Unbonded; otherwise the full timeout elapses.
                        await Task.Delay(BLEConstants.BondingTimeout, bondingCancellationToken);
                    }
                    catch (TaskCanceledException e)
                    {
                        logger.Trace(e, "Bonding task cancelled");
                    }
                    logger.Trace("End bonding {0} {1}", UUID, BondedState);
                    // The result is the bond state read at this moment, so a bonding still in
                    // progress after the timeout is reported as Pending.
                    bondState.SetResult(BondedState);
                    ReestablishNotification();
                    //lets do this afterwards as they might need bonding
                    _owner.PopAction(this,"CreateBond");
                }
            }, "Unknown");
            return bondState.Task;
        }

        /// <summary>
        /// Read live from the Android device on every access: None maps to Unbonded, Bonding to
        /// Pending, Bonded to Bonded, anything else to Unknown.
        /// </summary>
        public BLEBondState BondedState
        {
            get
            {
                switch (device.BondState)
                {
                    case (Bond.None):
                        return BLEBondState.Unbonded;
                    case (Bond.Bonding):
                        return BLEBondState.Pending;
                    case (Bond.Bonded):
                        return BLEBondState.Bonded;
                    default:
                        return BLEBondState.Unknown;
                }
            }
        }

        /// <summary>
        /// Raises the event only on a change; Bonded and Unbonded also release the bond handle and
        /// cancel the CreateBond wait, while Pending leaves the wait running.
        /// </summary>
        internal void BondedStateUpdated()
        {
            if (_bondedState != BondedState)
            {
                logger.Trace("{0} BondedState changed: old state: {1}, new state {2}", UUID, _bondedState, BondedState);
                _bondedState = BondedState;
                OnDeviceBondStateChanged?.Invoke(this);
                if (_bondedState == BLEBondState.Bonded || _bondedState == BLEBondState.Unbonded)
                {
                    _bondStateHandle.Set();
                    _bondingCancellationTokenSource?.Cancel();
                }
            }
        }
        #endregion

        #region IBLEDevice implementation

        /// <summary>
        /// Throws while disconnected. Discovery is double-checked: the outer count test avoids the
        /// lock once services are cached, and the inner test lets callers that queued behind the
        /// lock reuse the discovery that just finished.
        /// </summary>
        public async Task<List<IBLEService>> DiscoverServices(List<Guid> serviceUUIDs)
        {
            if (State == BLEDeviceState.Disconnected)
            {
                throw new BLEDeviceDisconnectedException(this, string.Format("Device is in Disconnected state: {0}", UUID)); //we have neither services nor chars
            }
            if (_services.Count == 0)
            {
                logger.Trace("{0} Will do service discovery", UUID);
                using (await _discoverLock.LockAsync())
                {
                    if (_services.Count == 0)
                    {//check if this was a query latecomer and the discovery has been done already
                        logger.Trace("{0} Does service discovery", UUID);
                        discoverSuccess = true;
                        _discoverServicesHandle.Reset();
                        _owner.DiscoverServices(this);

                        //wait for the discovery to complete
                        try
                        {
                            // Waits up to 15 seconds for DiscoveryDone, DiscoveryFailed or a
                            // disconnection in StateChanged to set the handle; the bool result is
                            // ignored and the service count decides.
                            await Task.Run(() => { return _discoverServicesHandle.WaitOne(TimeSpan.FromMilliseconds(ServiceDiscoveryWaitTimeout)); });
                        }
                        catch (TaskCanceledException)
                        {
                            logger.Trace("DiscoverServices: wait was canceled");
                        }
                        //in case services discovery fails, we need to do a reconnect
                        if (Services.Count == 0)
                        {
                            logger.Trace("{0} Reconnecting because service discovery failed", UUID);
                            if (!disconnected)
                            {
                                await Disconnect();
                                if (PreferredConnectionMethod == ConnectionMethod.Auto)
                                {
                                    // Not awaited, so the reconnection proceeds in the background
                                    // while the exception below is thrown.
                                    Connect();
                                }
                            }
                            throw new BLEDeviceDisconnectedException(this, string.Format("Services discovered {0}, for device {1}", Services.Count, UUID));
                        }
                        logger.Trace("{0} Done service discovery {1} {2}", UUID, disconnected, discoverSuccess);
                        if (disconnected)
                        {
                            throw new BLEDeviceDisconnectedException(this, string.Format("device {0} is disconnected", UUID));
                        }
                        if (!discoverSuccess)
                        {
                            throw new BLEDeviceException(this);//with no error code
                        }
                    }
                }
            }
            // A null or empty filter returns every service; otherwise results follow the order of
            // serviceUUIDs, and UUIDs that were not discovered are skipped.
            if (serviceUUIDs == null || serviceUUIDs.Count == 0)
            {
                return new List<IBLEService>(_services.Values);
            }
            List<IBLEService> ret = new List<IBLEService>();
            foreach (Guid g in serviceUUIDs)
            {
                if (_services.TryGetValue(g, out IBLEService foundService))
                {
                    ret.Add(foundService);
                }
            }
            return ret;
        }


        public string Name
        {
            get
            {
                return device.Name;
            }
        }

        /// <summary>
        /// Recomputed from the Android device on every access through
        /// BLEDroidDeviceAddressConverter.
        /// </summary>
        public Guid UUID
        {
            get
            {
                return BLEDroidDeviceAddressConverter.DeviceToUuid(device);
            }
        }

        /// <summary>
        /// Reports Disconnected whenever there is no gatt or the adapter is not On; otherwise it
        /// asks BluetoothManager for the GATT profile state, and any state not listed below, such
        /// as Disconnecting, also reads as Disconnected.
        /// </summary>
        public BLEDeviceState State
        {
            get
            {
                //we have to check both because sometimes the gatt is connected but
                //the BT has been turned off
                if ((gattDevice != null) && (_owner.State == BLEState.On))
                {
                    var state = _owner._bluetoothManager.GetConnectionState(device, ProfileType.Gatt);
                    switch (state)
                    {
                        case ProfileState.Disconnected:
                            return BLEDeviceState.Disconnected;
                        case ProfileState.Connected:
                            return BLEDeviceState.Connected;
                        case ProfileState.Connecting:
                            return BLEDeviceState.Connecting;
                    }
                }

                return BLEDeviceState.Disconnected;
            }
        }
        /// <summary>
        /// Returns a new list each time, so callers can modify it without touching the cached
        /// services.
        /// </summary>
        public List<IBLEService> Services
        {
            get
            {
                return new List<IBLEService>(_services.Values);
            }
        }

        public ConnectionMethod PreferredConnectionMethod
        {
            get
            {
                return _preferredConnectionMethod;
            }
            // Logs only when the value actually changes.
            private set
            {
                if (_preferredConnectionMethod == value) return;
                _preferredConnectionMethod = value;
                logger.Trace("{0} PreferredConnectionMethod Changed to {1}", UUID, _preferredConnectionMethod);
            }
        }

        #endregion
        /// <summary>
        /// Serialises service discovery per device.
        /// </summary>
        readonly AsyncLock _discoverLock = new AsyncLock();
        /// <summary>
        /// The MTU reset happens even when the change is ignored; the rest runs only while
        /// WillReconnect is Normal and, unless force is set, only when State differs from
        /// LastState.
        /// </summary>
        internal async void StateChanged(bool force = false)
        {
            if (State == BLEDeviceState.Disconnected)
            {
                _mtuSize = 23;
                _requestedMtu = false;
            }
            if (WillReconnect == FailedReconnectState.Normal)
            {
                if ((!(LastState == State)) || force)
                {
                    LastState = State;
                    if (State == BLEDeviceState.Disconnected)
                    {
                        _mtuSize = 23;
                        // Pending queued operations for this device are dropped, the services are
                        // told about the disconnection and cleared, and every wait handle is set
                        // so blocked callers return at once.
                        _owner.EmptyQueue(this);
                        WillReconnect = FailedReconnectState.Normal;
                        foreach (BLEDroidService serv in _services.Values)
                        {
                            serv.Disconnected();
                        }
                        _services.Clear();
                        //put all the handles in a state to abort waiting
                        _discoverServicesHandle.Set();
                        _bondStateHandle.Set();
                        _mtuSizeHandler.Set();
                        // After an explicit Disconnect the gatt is closed here; Task.Yield lets
                        // the rest of this call finish before Close runs.
                        if (disconnected)
                        { //only close, otherwise we are probably being disconnected
                            if (gattDevice != null)
                            {
                                BluetoothGatt cacheGatt = gattDevice;
                                gattDevice = null;
                                await Task.Yield();
                                cacheGatt.Close();
                            }
                        }
                        else if (_owner.State == BLEState.On)
                        {
                            // Without an explicit disconnect and with the adapter on, a reset of
                            // _manualResetEvent is posted to the main looper and applied only if
                            // the device is still neither connected nor explicitly disconnected
                            // when it runs, so a later wait blocks until the next state change.
                            using (Handler handler = new Handler(Looper.MainLooper))
                            {
                                handler.Post(() =>
                                {
                                    if ((!disconnected) && (State != BLEDeviceState.Connected))
                                    {
                                        _manualResetEvent.Reset();
                                    }
                                });
                            }
                        }
                        else
                        {
                            // The adapter is not on, so no reconnection can follow and the connect
                            // waiter is released.
                            _manualResetEvent.Set();
                        }
                    }
                    else
                    {
                        if (State == BLEDeviceState.Connected)
                        {
                            // On a new connection, RSSI polling restarts only when listeners are
                            // already subscribed.
                            if (onRSSIReceived?.GetInvocationList().Length > 0)
                            {
                                _owner.AddToQueue(this, () =>
                                {
                                    gattDevice?.ReadRemoteRssi();
                                }, "ReadRemoteRssi");
                            }
                        }
                        else
                        {
                            // Any other state, such as Connecting, drops the cached services and
                            // releases discovery and bonding waiters.
                            foreach (BLEDroidService serv in _services.Values)
                            {
                                serv.Disconnected();
                            }
                            _discoverServicesHandle.Set();
                            _bondStateHandle.Set();
                            _services.Clear();
                        }
                    }
                    // Signalled on every processed change so Connect and Disconnect see the
                    // outcome, and subscribers are notified afterwards.
                    _manualResetEvent.Set();
                    OnDeviceStateChanged?.Invoke(this);
                }
            }
            else
            {
                logger.Trace("{0} ignoring state change {1}", device.Address, State);
            }
        }

        /// <summary>
        /// Only the first subscriber, while connected, queues a read; later subscribers share the
        /// polling loop that OnRSSI keeps alive.
        /// </summary>
        private void AddRSSINotificationListener(RSSINotify notify)
        {
            onRSSIReceived += notify;
            if ((onRSSIReceived.GetInvocationList().Length == 1) && (State == BLEDeviceState.Connected))
            {
                _owner.AddToQueue(this, () =>
                {
                    gattDevice.ReadRemoteRssi();
                }, "AddRSSINotificationListener");
            }
        }
        private void RemoveRSSINotificationListener(RSSINotify notify)
        {
            onRSSIReceived -= notify;
        }
        /// <summary>
        /// Delivers the reading, then queues the next read one second later if the device is still
        /// connected and has listeners; the loop ends when the last listener leaves or the link
        /// drops.
        /// </summary>
        internal async void OnRSSI(int rssi)
        {
            onRSSIReceived?.Invoke(this, rssi);
            if (State == BLEDeviceState.Connected && (onRSSIReceived != null) && (onRSSIReceived.GetInvocationList().Length > 0))
            {
                //add one more query in 1 second
                await Task.Delay(TimeSpan.FromSeconds(1));
                if (State == BLEDeviceState.Connected && (onRSSIReceived != null) && (onRSSIReceived.GetInvocationList().Length > 0))
                {
                    _owner.AddToQueue(this, () =>
                    {
                        gattDevice.ReadRemoteRssi();
                    }, "ReadRemoteRSSI- OnRssi");
                }
            }

        }
    } //BLEDroidDevice
}
