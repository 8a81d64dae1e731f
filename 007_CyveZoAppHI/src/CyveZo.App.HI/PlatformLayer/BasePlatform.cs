using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BLE;
using System.Threading;
using Polly;
using Common;
using Common.Logging;
using System.Diagnostics;
using CyveZo.App.BLE.Extensions;
using CyveZo.App.Common.DataStructures;
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.Platform;
using CyveZo.App.HI.SafePlatform;
using CyveZo.App.HI.Debug;

namespace CyveZo.App.HI
{
    internal abstract class BasePlatform : IHIPlatform
    {
        #region Variables
        internal Dictionary<string, IHIProperty> properties = new Dictionary<string, IHIProperty>();
        internal Dictionary<Guid, List<DataChanged>> listeners = new Dictionary<Guid, List<DataChanged>>();
        internal ManualResetEvent connectedEvent = new ManualResetEvent(false);
        internal bool enabled = true;

        // The actual IBLEDevice that this platform is initialized with
        internal IBLEDevice device;
        internal GATTServerDescription serverDescription;

        internal bool disconnectedFromPlatform = false;
        internal bool disconnectedWasCalled = false;
        internal HIPlatformConnectionState state;
        internal IHIPlatformDebugHook debugHook;
        internal HIInterfaceType interfaceType = HIInterfaceType.Unknown;

        OperationQueue<object> operations = new OperationQueue<object>();

        internal readonly Dictionary<Guid, PlatformOS> DirectStreamToPlatformMapper = new Dictionary<Guid, PlatformOS>
        {
            { BLEConstants.ASHAService, PlatformOS.Android },
            { BLEConstants.LeaService, PlatformOS.iOS }
        };

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<BasePlatform>();

        #endregion Variables
       
        #region Dependencies

        public AsyncLock SecurityBufferLock { get; } = new AsyncLock();

        #endregion Dependencies
       
        #region Properties

        public OperationQueue<object> Operations => operations;

        public bool UseQueue { get; set; }

        public virtual IHIPlatformDebugHook DebugHook
        {
            get { return debugHook; }
            set { debugHook = value; }
        }

        public HIInterfaceType InterfaceType
        {
            get { return interfaceType; }
            set { interfaceType = value; }
        }

        public bool IsInitialized
        {
            get { return device != null; }
        }

        public IBLEDevice Device
        {
            get { return device; }
        }

        public GATTServerDescription ServerDescription
        {
            get { return serverDescription; }
        }

        #endregion Properties
        
        #region Platform stuff

        /// <summary>
        /// Initializes this instance with the given device. Throws a PlatformAlreadyInitializedException if the platform is already initialized. If the device is connected, the handshake in ReInitializeAfterReconnect() will be called.
        /// </summary>
        /// <param name="device">A valid IBLEDevice that implements the instrument</param>     
        public virtual async Task InitializePlatform(IBLEDevice device, GATTServerDescription serverDescription)
        {
            // Connection state is published before the initialization check, so subscribers see
            // Connecting on every call.
            this.State = HIPlatformConnectionState.Connecting;
            this.TrustedBondMethod = HIPlatformTrustedBondMethod.None;
            this.TrustedBondStarted = default(DateTime);
            this.disconnectedFromPlatform = false;

            if (this.IsInitialized)
            {
                throw new PlatformAlreadyInitializedException();
            }

            this.device = device;
            this.serverDescription = serverDescription;

            // The subscription is made before the state test, so a connect event that arrives
            // after it is not missed.
            this.device.OnDeviceStateChanged += DeviceConnectionChanged;
            if (this.device.State == BLEDeviceState.Connected)
            {

                await this.device.RequestMTU(BLEConstants.NormalMTU);
                // Released before the handshake, so WaitForConnect callers can proceed while
                // ReInitializeAfterReconnect is still running.
                this.connectedEvent.Set();
                try
                {
                    await ReInitializeAfterReconnect();
                    // Promote only if nothing changed the state during the handshake; a disconnect
                    // or a subclass state must not be overwritten.
                    if (this.State == HIPlatformConnectionState.Connecting)
                        this.State = InitialConnectedState;
                }
                catch (BLEDeviceDisconnectedException de)
                { }
            }
        }

        #endregion Platform stuff

        #region Handling changes in the device state

        /// <summary>
        /// Three branches: enabled and connected re-runs the handshake; enabled and disconnected
        /// tears down once; anything else (disabled, or another device state) also tears down once,
        /// but leaves the platform in Connecting.
        /// </summary>
        private async void DeviceConnectionChanged(IBLEDevice device)
        {

            // Inject a pause if the device is already bonded and we are connected
            if (enabled && device.State == BLEDeviceState.Connected)
            {
                // Re-arms the one-shot teardown below for the next disconnect.
                disconnectedWasCalled = false;

                try
                {
                    if (device.BondedState == BLEBondState.Bonded && BLEConstants.PostConnectDelayInMs > 0)
                    {
                        logger.Trace("{0} Delaying ServiceDiscover/MTU request", device.UUID);
                        await Task.Delay(BLEConstants.PostConnectDelayInMs);
                    }

                    // DFU does not want to reinitialize
                    if (this.State == HIPlatformConnectionState.WaitingForBoot)
                    {
                        // Do Nothing
                    }
                    else
                    {
                        this.State = HIPlatformConnectionState.Connecting;
                        await ReInitializeAfterReconnect();

                        // Promote only if the handshake left the state untouched; a disconnect
                        // during it must win.
                        if (this.State == HIPlatformConnectionState.Connecting)
                        {
                            // The trusted state is published only after a fixed 2000 ms pause.
                            if (this.InitialConnectedState == HIPlatformConnectionState.TrustedConnected)
                                await Task.Delay(2000);

                            this.State = InitialConnectedState;
                        }
                    }
                    // Set after the handshake, so WaitForConnect callers resume with properties
                    // already rediscovered.
                    this.connectedEvent.Set();
                }
                catch (BLEDeviceException de)
                {
                    logger.Error(de, "Device was disconnected while initializing");
                }

                // Runs even if initialization failed; an MTU failure is logged and never
                // propagated.
                try
                {
                    await this.device.RequestMTU(BLEConstants.NormalMTU);
                }
                catch (Exception e)
                {
                    logger.Error(e, "MTU request failed");
                }
            }
            else if (enabled && device.State == BLEDeviceState.Disconnected)
            {
                // Guards against repeated teardown when the device reports Disconnected more than
                // once before reconnecting.
                if (!disconnectedWasCalled)
                {
                    disconnectedWasCalled = true;
                    // Disconnected() sets the state to Disconnected and signals connectedEvent;
                    // the Reset right after it closes the gate again for later waiters.
                    Disconnected();
                    this.connectedEvent.Reset();

                    // DFU does not want to change state
                    if (this.State == HIPlatformConnectionState.WaitingForBoot)
                    {
                        // Do Nothing
                    }
                    else
                    {
                        this.State = HIPlatformConnectionState.Disconnected;
                    }
                }
            }
            else if (!disconnectedWasCalled)
            {
                disconnectedWasCalled = true;
                Disconnected();
                this.connectedEvent.Reset();

                // DFU does not want to change state
                if (this.State == HIPlatformConnectionState.WaitingForBoot)
                {
                    // Do Nothing
                }
                else
                {
                    // Subscribers see Disconnected from Disconnected() first and then Connecting.
                    this.State = HIPlatformConnectionState.Connecting;
                }
            }
        }

        /// <summary>
        /// Returns once the device is connected or the platform is disabled. Throws
        /// OperationCanceledException on cancellation, and BLEDeviceDisconnectedException after an
        /// explicit Disconnect().
        /// </summary>
        internal async Task WaitForConnect(System.Threading.CancellationToken token)
        {
            // Wait for device becomes connected
            await Task.Run(() =>
            {
                // The condition is re-checked after every wake-up, because connectedEvent is also
                // set on disconnect.
                while (enabled && !disconnectedFromPlatform && device.State != BLEDeviceState.Connected && !token.IsCancellationRequested)
                {
                    // WaitAny also returns on cancellation, so a cancelled token never blocks
                    // here.
                    WaitHandle.WaitAny(new WaitHandle[] { connectedEvent, token.WaitHandle });
                }
                token.ThrowIfCancellationRequested();
            }, token);

            if (disconnectedFromPlatform)
                throw new BLEDeviceDisconnectedException(device);
        }

        #endregion

        #region Property maintenance

        /// <summary>
        /// Determines whether the platform has the specified UUID as a characteristic
        /// </summary>
        /// <returns><c>true</c> if this instance has support the specified uuid; otherwise, <c>false</c>.</returns>
        /// <param name="uuid">UUID.</param>
        public bool HasSupport(Guid uuid)
        {
            return (serverDescription.LookupCharacteristicsByUUID(uuid) != null);
        }

        /// <summary>
        /// Adds an activity listener for the given UUID
        /// </summary>
        /// <param name="uuid">UUID.</param>
        /// <param name="listener">Listener.</param>
        public void AddListener(Guid uuid, DataChanged listener)
        {
            if (HasSupport(uuid))
            {
                // The device-level subscription is made once per UUID, on its first listener.
                if (!listeners.ContainsKey(uuid))
                {
                    listeners.Add(uuid, new List<DataChanged>());
                    AddDeviceListener(uuid);
                }

                // Duplicates are allowed, so a listener added twice must be removed twice.
                listeners[uuid].Add(listener);
            }
            else
                throw new HIUnsupportedException(device);
        }
        
        /// <summary>
        /// Removes the activity listener for the given UUID
        /// </summary>
        /// <param name="uuid">UUID.</param>
        /// <param name="listener">Listener.</param>
        public void RemoveListener(Guid uuid, DataChanged listener)
        {
            // An unsupported UUID is ignored here, whereas AddListener throws for it.
            if (HasSupport(uuid))
            {
                if (listeners.ContainsKey(uuid))
                {
                    List<DataChanged> current = listeners[uuid];
                    if (current.Contains(listener))
                    {
                        current.Remove(listener);
                        // The device subscription is dropped when the last listener for the UUID
                        // goes.
                        if (current.Count == 0)
                        {
                            listeners.Remove(uuid);
                            RemoveDeviceListener(uuid);
                        }
                    }
                }
            }
        }

        internal abstract void AddDeviceListener(Guid uuid);
        internal abstract void RemoveDeviceListener(Guid uuid);

        internal void CharacteristicChanged(IBLECharacteristics characteristics)    {
            // The listeners are copied first, so a callback that adds or removes listeners does
            // not alter the list being enumerated.
            var c = new List<DataChanged>();

            var specificListeners = listeners.ContainsKey(characteristics.UUID);
            
            if (specificListeners)
                foreach (var l in listeners[characteristics.UUID])  // listen specifically on the characteristic
                    c.Add(l);
            
            foreach(var l in c) {
                l(characteristics.UUID, characteristics.Data);
            }
        }

        #endregion Property maintenance

        #region Property management

        public abstract Task<byte[]> GetData(Guid uuid);

        public abstract Task SetData(Guid uuid, byte[] data);

        public abstract Task Read(IHIProperty[] properties, HIProgressReading progress = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        public abstract Task AddChangeListeners(IHIProperty[] properties, PropertyChanged changeListeners);

        // Get property 
        public async Task<T> Get<T>() where T : IHIProperty
        {
            // The lookup key is the type's full name, which has to match the characteristic's
            // RefName in the server description.
            var name = typeof(T).FullName;  // Name of it is the assemblyname
            if (properties.ContainsKey(name))
            {
                return (T)properties[name];
            }
            else
            {
                // InitializeProperty may store null for an unsupported name. Later calls then
                // return default without running discovery again.
                await InitializeProperty(name);

                if (properties.ContainsKey(name))
                {
                    return (T)properties[name];
                }
                else
                    return default(T);
            }
        }

        public async Task<IHIProperty> GetProperty(Type property)
        {
            var name = property.FullName;
            if (properties.ContainsKey(name))
            {
                return properties[name];
            }
            else
            {
                await InitializeProperty(name);

                if (properties.ContainsKey(name))
                {
                    return properties[name];
                }
                else
                    return null;
            }
        }

        internal virtual IHIProperty CreateProperty(GATTCharacteristic gc)
        {
            // Returns null when the name cannot be resolved to a type; the resolved type must have
            // a public parameterless constructor.
            var type = Type.GetType(gc.AssemblyName);
            if (type != null)
            {
                return (IHIProperty)Activator.CreateInstance(type);
            }
            else
                return null;
        }

        internal abstract Task InitializeProperty(string name, bool create = true, bool force = false);

        internal abstract Task ReInitializeAfterReconnect();

        #endregion Property management
         
        #region Connection lifecycle

        public event ConnectionStateChanged OnConnectionStateChanged;

        internal void NotifyConnectionStateChanged()
        {
            OnConnectionStateChanged?.Invoke(this, State);
        }

        public event TrustedConnectionLost OnLostTrustedConnection;

        internal void NotifyLostTrustedConnection()
        {
            OnLostTrustedConnection?.Invoke(this);
        }

        public event MessageIntegrityCheckError OnMessageIntegrityCheckError;

        public HIPlatformConnectionState State
        {
            get { return state; }
            internal set {
                // The event fires only on an actual change, so repeated assignments are silent.
                if (state != value)
                {
                    state = value;
                    NotifyConnectionStateChanged();
                }
            }
        }

        internal virtual void Disconnect()
        {
            // Properties are told first, while the collection is still filled; it is cleared
            // below.
            foreach (var property in properties.Values)
            {
                if (property is PlatformProperty) ((PlatformProperty)property).Disconnected(); 
            }
            // Makes any pending or future WaitForConnect throw instead of waiting.
            disconnectedFromPlatform = true;
            // Unsubscribed before device.Disconnect(), so the resulting state change does not
            // reach DeviceConnectionChanged.
            device.OnDeviceStateChanged -= DeviceConnectionChanged;
            device.Disconnect();
            properties.Clear();
            listeners.Clear();
            UseQueue = false;
            State = HIPlatformConnectionState.Disconnected;
            // Signals connectedEvent so that waiters wake up and see disconnectedFromPlatform. The
            // state is already Disconnected, so no second event fires.
            Disconnected();
        }

        public bool Enabled
        {
            get { return enabled; }
            set {
                if (enabled != value) {
                    enabled = value;
                    if (enabled)
                        device.OnDeviceStateChanged += DeviceConnectionChanged;
                    else
                        device.OnDeviceStateChanged -= DeviceConnectionChanged;
                    // Applies the new value at once. Disabling takes the handler's last branch,
                    // and enabling re-runs the handshake if the device is connected.
                    DeviceConnectionChanged(device);
                }
            }
        }

        public virtual Task DisablePlatform()
        {
            Enabled = false;
            return Task.FromResult<object>(null);
        }

        public virtual Task ResumePlatform()
        {
            Enabled = true;
            return Task.FromResult<object>(null);
        }

        #endregion Connection lifecycle

        #region Security

        public HIPlatformTrustedBondMethod TrustedBondMethod { get; internal set; }

        public virtual Task<uint> GetPasscodeAttemptsLeft()
        {
            return Task.FromResult((uint)0);
        }

        public virtual Task<HIPlatformBatteryLevel> GetBatteryLevel()
        {
            return Task.FromResult(HIPlatformBatteryLevel.Normal);
        }

        public virtual Task<TrustedBondInformation> CreateTrustedBondUsingBoot(System.Threading.CancellationToken cancellationToken)
        {
            // Trusted-bond operations throw by default; only subclasses that override them support
            // bonding.
            throw new CannotCreateTrustedBondException(device);
        }

        public virtual Task CreateTrustedBondForDFU()
        {
            throw new CannotCreateTrustedBondException(device);
        }
        
        public virtual Task<TrustedBondInformation> CreateTrustedBondUsingPasscode(string passcode)
        {
            throw new CannotCreateTrustedBondException(device);
        }

        public Task CancelCreateTrustedBond()
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task EstablishTrustedBond(TrustedBondInformation information)
        {
            throw new CannotCreateTrustedBondException(device);
        }

        public DateTime TrustedBondStarted { get; internal set; }

        public virtual TrustedBondInformation? CurrentTrustedBondInformation
        {
            // Null by default; subclasses that support trusted bonds override this.
            get { return null; }
        }

        public virtual bool InTrustedBondCreation
        {
            get { return false; }
        }

        public virtual bool MICEnabled
        {
            get { return false; }
        }

        #endregion Security

        #region Disconnected

        internal virtual void Disconnected()
        {
            // Wakes WaitForConnect so it can re-check whether to keep waiting.
            this.connectedEvent.Set();

            State = HIPlatformConnectionState.Disconnected;

            // Propagate to all properties
            foreach (var property in properties.Values)
            {
                if (property is PlatformProperty) ((PlatformProperty)property).DeviceDisconnected();
            }
        }
        #endregion Disconnected

        #region HCC Support
        
        /// <summary>
        /// The state reached after a successful handshake; subclasses may override it.
        /// </summary>
        internal virtual HIPlatformConnectionState InitialConnectedState
        {
            get { return HIPlatformConnectionState.TrustedConnected; }
        }
        #endregion HCC Support

        #region Debug

        public virtual async Task<HIContent> ReadoutAllSettings()
        {
            var desc = ServerDescription;

            
            var hic = new HIContent();
            foreach (var service in desc.Services)
            {
                var sic = new ServiceContent();
                sic.Name = service.Name;
                sic.UUID = service.UUID;
                hic.Services.Add(sic);

                foreach (var property in service.Characteristics)
                {
                    // Characteristics whose RefName yields no property are omitted from the
                    // result.
                    var p = await GetProperty(Type.GetType(property.RefName));
                    if (p != null)
                    {
                        // Non-readable properties report whatever Data they already hold.
                        if (p.Readable)
                            await p.Read();
        
                        var pic = new PropertyContent
                        {
                            Name = property.Name,
                            Handle = property.Handle,
                            UUID = property.UUID,
                            Value = p.Data,
                            Content = p.ToString(),
                        };
                        sic.Properties.Add(pic);
                    }
                }
            }

            return hic;
        }

        #endregion

        #region streaming
        public async Task<IEnumerable<PlatformOS>> GetSupportedDirectStreamingPlatformOS()
        {
            // Only the services listed in the mapper are discovered. A null result yields an empty
            // list.
            var discoveredServices = await device.DiscoverServices(DirectStreamToPlatformMapper.Keys.ToList());
            if (discoveredServices == null)
                return new List<PlatformOS>();

            // The query is deferred and is evaluated when the caller enumerates it.
            return discoveredServices.Where(x => DirectStreamToPlatformMapper.ContainsKey(x.UUID)).Select(x => DirectStreamToPlatformMapper[x.UUID]);
        }

        public async Task<bool> IsAshaStreamingSupported()
        {
            return await device.DiscoverService(BLEConstants.ASHAService) != null;
        }
        #endregion
    }
}
