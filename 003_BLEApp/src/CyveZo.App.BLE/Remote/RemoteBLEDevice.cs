/*
 * Represents one remote BLE device whose operations are forwarded to a RemoteBLEManager and
 * completed by internal callbacks from that manager. Each async request (connect, bond, MTU,
 * disconnect, service discovery) resets a manual-reset wait handle, calls the manager, then blocks
 * a thread-pool task on that handle until the matching callback (UpdateState, BondStateChanged,
 * OntMtu, OnServiceDiscoveryCompleted) sets it or a timeout passes. The result is then read from
 * the device's own fields, not from the callback. Resetting before calling the manager keeps a
 * fast callback from being lost. A change to Disconnected releases the connection and bond waits
 * and clears the cached services.
 */
using BLE.Remote;
using Common;
using Common.Logging;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BLE.Remote
{
    /// <summary>
    /// Class for handling Remote Device
    /// </summary>
	internal class RemoteBLEDevice : IBLEDevice
	{
        // ConnectionState Handler
        private EventWaitHandle connectionStateHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        // BondState Handler
        private EventWaitHandle bondStateHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        // ServicesDiscovery
        private EventWaitHandle serviceDiscoveryStateHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        // ServiceDiscoveryLock
        private AsyncLock discoverLock = new AsyncLock();
        // MTU size EventHandle
        private EventWaitHandle mtuHandler = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Backing field for BondedState; starts as Unavailable and is what CreateBond checks and
        /// returns.
        /// </summary>
        private BLEBondState _bonedstate = BLEBondState.Unavailable;

        // Local cache of Services
        private List<IBLEService> services = new List<IBLEService>();

        private RemoteBLEManager manager;
        private string name;
        /// <summary>
        /// Starts at 23 and holds the last size reported through OntMtu; read back by MTU and
        /// RequestMTU.
        /// </summary>
        private int mtu = 23;

        /// <summary>
        /// Returns the live cache, not a copy, so holders see services added by discovery and the
        /// clear on disconnect.
        /// </summary>
        public List<IBLEService> Services
        {
            get { return services; }
        }

		public string Name
		{
			// Falls back to the UUID text while no name is set.
			get { return name ?? UUID.ToString(); }
			set
			{
				// The event fires only on a real change; the constructor also sets Name through
				// here, but no handler can be attached yet.
				if (name != value)
				{
					name = value;
					if (OnDeviceNameChanged != null)
					{
						OnDeviceNameChanged(this);
					}
				}
			}
		}

		public BLEDeviceState State
		{
			get;
			private set;
		}

		public Guid UUID { get; private set; }

		public event DeviceBondStateChanged OnDeviceBondStateChanged;
		public event DeviceStateChanged OnDeviceStateChanged;
		public event DeviceNameChanged OnDeviceNameChanged;

        /// <summary>
        /// State is set through its private setter, so construction raises no state event and
        /// touches no wait handle.
        /// </summary>
        internal RemoteBLEDevice(RemoteBLEManager manager, string name, Guid uuid, BLEDeviceState state)
        {
            this.manager = manager;
            Name = name;
            UUID = uuid;
            State = state;
        }


        private RSSINotify rssiListerners;
        /// <summary>
        /// The manager is asked for RSSI updates only when the first handler is added (invocation
        /// count becomes 1) and told to stop when the last one is removed; a second handler does
        /// not register again.
        /// </summary>
        public event RSSINotify OnRSSIReceived
        {
            add
            {
                rssiListerners += value;
                if (rssiListerners.GetInvocationList().Length == 1)
                {
                    manager.RegisterRSSI(this);
                }
            }
            remove
            {
                rssiListerners -= value;
                if (rssiListerners == null || rssiListerners.GetInvocationList().Length == 0)
                {
                    manager.UnregisterRSSI(this);
                }
            }
        }

        /// <summary>
        /// Called by the manager with a new RSSI value and passed to every subscriber.
        /// </summary>
        internal void UpdateRSSI(int rssi)
        {
            if (rssiListerners != null)
                rssiListerners(this, rssi);
        }

        /// <summary>
        /// Acts only on a real change; disconnect cleanup runs before subscribers are notified, so
        /// handlers already see an empty Services list, and the handle is set last to wake Connect
        /// or Disconnect.
        /// </summary>
        internal void UpdateState(BLEDeviceState state)
        {
            if (State != state)
            {
                State = state;
                if (state == BLEDeviceState.Disconnected)
                {
                    Disconnected();
                }
                if (OnDeviceStateChanged != null)
                {
                    OnDeviceStateChanged(this);
                }
                // Release connect stateWaitHandle
                connectionStateHandle.Set();
            }
        }

        #region Device

        /// <summary>
        /// Async request to connect device with timeout
        /// </summary>
        public async Task<BLEDeviceState> Connect(int timeout = -1, bool autoConnect = true, CancellationToken cancellationToken = default)
		{
            // Only Connected short-circuits; a device that is still Connecting gets another
            // ConnectDevice request.
            if (State == BLEDeviceState.Connected)
            {
                // Device is already connected
                return State;
            }
                
            // reset Event
            connectionStateHandle.Reset();
            manager.ConnectDevice(this);

            // RunTask
            return await Task<BLEDeviceState>.Run(() =>
            {
                // A timeout of -1 waits without limit, and WaitOne(-1) inside the loop is also
                // unbounded.
                if (timeout == -1)
                {
                    connectionStateHandle.WaitOne();

                    // A wake-up that leaves the device in Connecting (for example Disconnected to
                    // Connecting) is not an answer, so the handle is reset and the wait repeats
                    // until another state arrives.
                    while ((State == BLEDeviceState.Connecting))
                    {
                        connectionStateHandle.Reset();
                        if (State != BLEDeviceState.Connecting)
                            break;

                        connectionStateHandle.WaitOne(timeout);
                    }
                }
                else
                {
                    // The deadline bounds the whole call: with timeout 5000 and a wake at 1200 ms
                    // still Connecting, the next wait gets about 3800 ms.
                    DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                    connectionStateHandle.WaitOne(timeout);

                    while ((State == BLEDeviceState.Connecting))
                    {
                        connectionStateHandle.Reset();
                        if (State != BLEDeviceState.Connecting)
                            break;

                        int remaining = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                        if (remaining <= 0)
                            break;

                        connectionStateHandle.WaitOne(remaining);
                    }
                }
                
                // The returned state may still be Connecting or Disconnected after a timeout, so
                // callers must inspect it.
                return State;
            });
        }
        #endregion

        #region Caching
        /// <summary>
        /// Refresh device cache
        /// </summary>
        /// <returns></returns>
        public Task RefreshDeviceCache()
        {
            // Completes at once without doing anything.
            return Task.FromResult(0);
        }
        #endregion

        #region Bond
        /// <summary>
        /// Async call to create bond
        /// </summary>
        /// <returns></returns>
        public async Task<BLEBondState> CreateBond()
        {
            if (_bonedstate == BLEBondState.Bonded)
            {
                return _bonedstate;
            }

            // reset Event
            bondStateHandle.Reset();
            manager.CreateBond(this);

            // RunTask
            return await Task<BLEBondState>.Run(() =>
            {
                // Polls in 500 ms slices and stops when bonded, when the device leaves Connected
                // or when CREATE_BOND_TIMEOUT passes; if the device is not connected at the call,
                // the loop never runs and the current bond state is returned at once.
                Task expiry = Task.Delay(RemoteSettings.CREATE_BOND_TIMEOUT);
                while (State == BLEDeviceState.Connected && (_bonedstate != BLEBondState.Bonded) && !expiry.IsCompleted)
                {
                    // Disconnected() also sets this handle, so a dropped link ends the wait early.
                    if (bondStateHandle.WaitOne(500))
                        bondStateHandle.Reset();
                }
                return _bonedstate;
            });
        }
        #endregion

        /// <summary>
        /// Request change of MTU size, bu this plain raw call
        /// </summary>
        /// <param name="mtu"></param>
        /// <returns></returns>
        public async Task<uint> RequestMTU(uint mtu)
        {
            // reset Event
            mtuHandler.Reset();
            // The requested size is passed on as an int.
            manager.RequestMTU(this, (int)mtu);

            await Task.Run(() =>
            {
                // The wait is bounded by CREATE_BOND_TIMEOUT; if no OntMtu arrives in time the
                // previous MTU is returned, so callers compare the result with what they asked
                // for.
                mtuHandler.WaitOne(RemoteSettings.CREATE_BOND_TIMEOUT);
            });
            return MTU;
        }

        /// <summary>
        /// Get check if MTU was updated
        /// </summary>
        public uint MTU
        {
            get { return (uint)mtu; }
        }

        /// <summary>
        /// Called by the manager with the negotiated size; storing it before setting the handle
        /// lets RequestMTU read the new value.
        /// </summary>
        internal void OntMtu(int size)
        {
            mtu = size;
            mtuHandler.Set();
        }

        /// <summary>
        /// State if Device has been pair, bonded
        /// </summary>
        public BLEBondState BondedState
        {
            get
            {
                return _bonedstate;
            }

            // This setter changes only the field; BondStateChanged is the path that also wakes
            // CreateBond and raises the event.
            internal set
            {

                this._bonedstate = value;
            }

        }

        /// <summary>
        /// Called from manager when bond changed
        /// </summary>
        /// <param name="state"></param>
        internal void BondStateChanged(BLEBondState state)
        {
            // The handle is set before the event is raised, so CreateBond may resume before
            // subscribers run.
            if (_bonedstate != state)
            {
                BondedState = state;

                // Realse Bond wait handle
                bondStateHandle.Set();
                if (OnDeviceBondStateChanged != null)
                {
                    OnDeviceBondStateChanged(this);
                }
            }
        }

        #region Disconnect of device
        /// <summary>
        /// Async call to disconnect from device
        /// </summary>
        public async Task<BLEDeviceState> Disconnect()
        {
            // Waits up to DISCONNECT_TIMEOUT for UpdateState; the returned State may still not be
            // Disconnected after a timeout.
            if (State != BLEDeviceState.Disconnected)
            {
                // reset Event
                connectionStateHandle.Reset();
                manager.DisconnectDevice(this);

                await Task.Run(() =>
                {
                    connectionStateHandle.WaitOne(RemoteSettings.DISCONNECT_TIMEOUT);
                });
            }
            else
            {
                // Even an already disconnected device is passed to the manager, but nothing is
                // awaited.
                manager.DisconnectDevice(this);
            }

            return State;
        }
        #endregion

        #region Discover Services
        /// <summary>
        /// Request a already discovered service
        /// </summary>
        /// <param name="serviceUUID"></param>
        /// <returns></returns>
        private IBLEService GetService(Guid serviceUUID)
        {
            // Linear search of the cache; the first service with an equal UUID wins, or null.
            return services.FirstOrDefault(c => c.UUID.Equals(serviceUUID));
        }

        /// <summary>
        /// Async call to discover services
        /// </summary>
        /// <param name="serviceUUIDs"></param>
        /// <returns></returns>
        public async Task<List<IBLEService>> DiscoverServices(List<Guid> serviceUUIDs = null)
        {
            // The lock serializes discovery so one call cannot reset the handle another is waiting
            // on.
            using (await discoverLock.LockAsync())
            {
                serviceUUIDs = serviceUUIDs ?? new List<Guid>();

                // Make a list of requested services we dont have already
                List<Guid> searchforService = new List<Guid>();
                if (services != null)
                {
                    foreach (Guid serid in serviceUUIDs)
                    {
                        if (GetService(serid) == null)
                            searchforService.Add(serid);
                    }
                }


                // Example: requesting A and B with both cached returns at once; with only A
                // cached, only B is sent to the manager, and the result holds A plus B if it was
                // found. An empty or null request always reaches the manager with an empty list.
                if (serviceUUIDs != null && serviceUUIDs.Count > 0 && searchforService.Count == 0)
                {
                    // We have allready found the requested services
                    return MapRequestedToFoundServices(serviceUUIDs);
                }

                // reset Event
                serviceDiscoveryStateHandle.Reset();

                manager.DiscoverServices(this, searchforService);

                await Task.Run(() =>
                {
                    // After DISCOVER_TIMEOUT the call returns whatever the cache holds.
                    serviceDiscoveryStateHandle.WaitOne(RemoteSettings.DISCOVER_TIMEOUT);
                });

                return MapRequestedToFoundServices(serviceUUIDs);
            }
        }

        /// <summary>
        /// Result follows the order of the requested UUIDs, skips ones not cached and repeats
        /// duplicates; an empty or null request returns a copy of the whole cache.
        /// </summary>
        private List<IBLEService> MapRequestedToFoundServices(List<Guid> characteristicsUUID)
        {
            List<IBLEService> serviceList = new List<IBLEService>();
            if (characteristicsUUID == null || characteristicsUUID.Count == 0)
            {
                //  Request all services
                serviceList.AddRange(services);
                return serviceList;
            }

            foreach (Guid servuuid in characteristicsUUID)
            {
                IBLEService ser = GetService(servuuid);
                if (ser != null)
                {
                    serviceList.Add(ser);
                }
            }
            return serviceList;
        }
        #endregion

        /// <summary>
        /// Reads a 4-byte count with BitConverter (machine byte order), then that many UUIDs
        /// through MarshallingUtility, advancing the caller's position so parsing can continue
        /// after this block.
        /// </summary>
        internal void OnServiceDiscoveryCompleted(byte[] bytes, ref int position)
        {
            int count = BitConverter.ToInt32(bytes, position);
            position += 4;
            for (int i = 0; i < count; i++)
            {
                Guid serviceUUID = MarshallingUtility.DeserializeUUID(bytes, ref position);
                // UUIDs already cached keep their existing service objects.
                if (GetService(serviceUUID) == null)
                    services.Add(new RemoteBLEService(manager, this, serviceUUID));
            }
            // set event to release wait
            serviceDiscoveryStateHandle.Set();
        }

        #region Cleanup after disconnect
        /// <summary>
        /// Cleanup local data, when device is disconnected
        /// </summary>
        internal void Disconnected()
        {
            // Realse Bond wait handle
            bondStateHandle.Set();

            // Release connect stateWaitHandle
            connectionStateHandle.Set();

            // Each service is told about the disconnect before the cache is emptied; entries are
            // cast to RemoteBLEService.
            foreach (RemoteBLEService service in services)
            {
                service.Disconnected();
            }

            services.Clear();
        }
        #endregion
        public Task<IBLEL2CAPChannel> OpenL2CAPChannel(int psm)
        {
            throw new NotImplementedException();
        }
    }

}
