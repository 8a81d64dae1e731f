/*
 * Bridges the Android Bluetooth stack to the IBLEManager interface. It scans through a shared scan
 * callback into OnLeScan, wraps each remote device in one cached BLEDroidDevice keyed by a Guid
 * derived from its address, and runs GATT operations through a queue. AddToQueue starts only the
 * head of a single global queue. The overridden GATT callbacks post to the main looper, report
 * results to the device or characteristic wrapper, and call PopAction to finish the head and start
 * the next item. Initialize must run before RetrieveDevices, StartScanning and CreateDevice, and
 * one retry counter is shared by every device and operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Common.Logging;
using Java.Lang.Reflect;
using CyveZo.App.Common.DataStructures;


namespace BLE.Droid
{
    /// <summary>
    /// Implements <see cref="IBLEManager">IBLEManager</see> for Android
    /// Use this when the project has been built for Android
    /// </summary>
    /// <seealso cref="IBLEManager"/>
    class BLEDroidManager : BluetoothGattCallback, IBLEManager
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<BLEDroidManager>();
        /// <summary>
        /// Pause between refreshing a device's GATT cache and asking for service discovery again
        /// when OnServicesDiscovered retries.
        /// </summary>
        static readonly TimeSpan RefreshGattDbPostDelay = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Set by Initialize. RetrieveDevices, StartScanning and CreateDevice throw
        /// InvalidOperationException while it is false.
        /// </summary>
        private bool _initialized;
        private readonly Context _context;
        internal BluetoothManager _bluetoothManager;
        /// <summary>
        /// Stays null when the device has no Bluetooth adapter; State then reports Unsupported and
        /// StartScanning does nothing.
        /// </summary>
        private BluetoothAdapter _bluetoothAdapter;

        /// <summary>
        /// Non-null while a scan is active, which is what IsScanning reports. It is cleared by
        /// StopScanning and by OnReceive when the adapter leaves PoweredOn.
        /// </summary>
        private FoundScannedDevice _foundScanCallback;
        /// <summary>
        /// Holds one wrapper per Guid so every callback for the same remote device resolves to the
        /// same BLEDroidDevice instance. That matters because _queues is keyed by the device
        /// object.
        /// </summary>
        private readonly Dictionary<Guid, BLEDroidDevice> _deviceCache = new Dictionary<Guid, BLEDroidDevice>();
        /// <summary>
        /// Holds one advertisement package per device Guid, reused across scan results until
        /// StopScanning clears it.
        /// </summary>
        private readonly Dictionary<Guid, BLEAdvertisementPackage> _advertisementScanCache = new Dictionary<Guid, BLEAdvertisementPackage>();
        /// <summary>
        /// OnCharacteristicRead fails a read with this status at once, without using the retry
        /// budget.
        /// </summary>
        private const int GATT_WRONG_STATE = 130;

        private BLEDroidScanCallback _scanBack;
        private List<Guid> _scanForServices;

        private const bool UseSingleQueue = true;
        /// <summary>
        /// Per-device queues that hold the same action objects as _singleQueue. PopAction dequeues
        /// from both, and EmptyQueue drops the device's entry.
        /// </summary>
        private readonly Dictionary<BLEDroidDevice, ListQueue<BLEDroidAction>> _queues = new Dictionary<BLEDroidDevice, ListQueue<BLEDroidAction>>();
        /// <summary>
        /// Global order across all devices. Only its head is ever started by AddToQueue, PopAction
        /// and EmptyQueue, so GATT operations run one after another.
        /// </summary>
        private readonly ListQueue<BLEDroidAction> _singleQueue = new ListQueue<BLEDroidAction>();
        private const int _retryMaxCount = 3;
        /// <summary>
        /// Retries left for failed reads, writes and service discoveries. It is reset to 3 after
        /// any success and is not tracked per device.
        /// </summary>
        private int _retryCount = _retryMaxCount;

        /// <summary>
        /// Awaited by WaitForL2CapConnection and closed by UnpublishL2CAPChannel.
        /// </summary>
        private BluetoothServerSocket _bluetoothServerSocket;

        /// <summary>
        /// Stores the context only; no Bluetooth service is touched until Initialize.
        /// </summary>
        internal BLEDroidManager(Context context)
        {
            _context = context;
            // The scan callback is created once because Android identifies a scan to stop by the
            // callback object passed to StartScan, so StartScanning and StopScanning must use the
            // same instance.
            CreateScanCallback();
        }

        /// <summary>
        /// Create an object that handles OnLeScan
        /// </summary>
        private void CreateScanCallback()
        {
            _scanBack = new BLEDroidScanCallback(this);
        }

        ///<inheritdoc cref="IBLEManager.Platform"/>
        public PlatformOS Platform => PlatformOS.Android;

        /// <summary>
        /// Called only from Initialize, once an adapter exists. It subscribes a
        /// BluetoothStateListener, which is handed this manager, to adapter-state, connection-state
        /// and bond-state broadcasts.
        /// </summary>
        private void RegisterBroadcastReceivers()
        {
            var filter = new IntentFilter();

            filter.AddAction(Android.Bluetooth.BluetoothAdapter.ActionStateChanged);
            filter.AddAction(BluetoothAdapter.ActionConnectionStateChanged);
            filter.AddAction(BluetoothDevice.ActionBondStateChanged);

            _context.RegisterReceiver(new BluetoothStateListener(this), filter);
        }

        /// <summary>
        /// Handles the three registered broadcast actions. As an async void method, its awaited
        /// disconnects cannot be awaited or observed by the broadcast caller.
        /// </summary>
        internal async void OnReceive(Context context, Intent intent)
        {
            logger.Trace("Intent from Bluetooth {0}", intent.Action);

            if (BluetoothAdapter.ActionStateChanged.Equals(intent.Action))
            {
                // Any state other than PoweredOn (off, unsupported or missing permissions) ends
                // the scan bookkeeping and disconnects cached devices. The listeners are told the
                // new state in every case, including a return to PoweredOn.
                if (State != BLEState.PoweredOn)
                {
                    // Only the callback reference is cleared, so IsScanning becomes false without
                    // calling StopScan.
                    _foundScanCallback = null;
                    // Takes a snapshot of the cache so the loop walks a fixed list while each
                    // disconnect is awaited in turn.
                    var items = new List<BLEDroidDevice>(_deviceCache.Values);
                    foreach (var device in items)
                    {
                        await device.Disconnect();
                    }
                }

                OnStateChanged?.Invoke(State);
            }
            else if (BluetoothAdapter.ActionConnectionStateChanged.Equals(intent.Action))
            {
                //ignore, since android only broadcasts when app is connected at the right time
            }
            else if (BluetoothDevice.ActionBondStateChanged.Equals(intent.Action))
            {
                // The changed device is taken from the intent extra, and its wrapper is updated on
                // the main thread.
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                logger.Trace("{0} Changed bonding state to {1}", device.Address, device.BondState);

                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() =>
                {
                    // Creates and caches a wrapper if this device has not been seen before.
                    GetCachedBleDroidDevice(device).BondedStateUpdated();
                });
                }
            }
        }

        /// <summary>
        /// Opens a GATT connection whose callbacks all come back to this manager, since it passes
        /// itself as the BluetoothGattCallback. The overload depends on the API level: below 21
        /// uses the three-argument form, 21 and 22 call the four-argument connectGatt by reflection
        /// with TRANSPORT_LE, and 23 and above use the public overload with BluetoothTransports.Le.
        /// For example, SdkInt 22 takes the reflection path.
        /// </summary>
        internal BluetoothGatt Connect(BLEDroidDevice device, bool autoConnect = true)
        {
            if ((int)Build.VERSION.SdkInt < 21)
            {
                return device.device.ConnectGatt(_context, autoConnect, this);
            }
            else
            {
                if ((int)Build.VERSION.SdkInt < 23)
                {
                    // Due to a known bug in Android versions older than 6.0, we need to initiate the transport mode = 2 (Low Energy)

                    Method connectGattMethod = device.device.Class.GetDeclaredMethod("connectGatt", new Java.Lang.Class[] {
                        Java.Lang.Class.FromType(typeof(Android.Content.Context)),
                        Java.Lang.Boolean.Type,
                        Java.Lang.Class.FromType(typeof(BluetoothGattCallback)),
                        Java.Lang.Integer.Type
                    });
                    // Reads the static TRANSPORT_LE field, which is why the instance argument is
                    // null.
                    int transportLe = device.device.Class.GetDeclaredField("TRANSPORT_LE").GetInt(null);
                    return (BluetoothGatt)connectGattMethod.Invoke(device.device, _context, autoConnect, this, transportLe);
                }
                else
                {
                    return device.device.ConnectGatt(_context, autoConnect, this, BluetoothTransports.Le);
                }
            }

        }

        /// <summary>
        /// Queues service discovery behind any pending GATT operation. When it runs on a connected
        /// device, the result arrives in OnServicesDiscovered, which pops the queue; otherwise the
        /// device is told discovery failed.
        /// </summary>
        internal void DiscoverServices(BLEDroidDevice device)
        {
            AddToQueue(device, () =>
            {
                if (device.State == BLEDeviceState.Connected)
                {
                    logger.Trace("Start discover services");
                    device.gattDevice.DiscoverServices();
                }
                else
                {
                    logger.Trace("Discover services failed, since we are not connected");
                    device.DiscoveryFailed();
                }
            }, "DiscoverServices");
        }

        ///<inheritdoc cref="IBLEManager.OnStateChanged">OnStateChanged</inheritdoc>
        public event BLEStateChanged OnStateChanged;

        ///<inheritdoc cref="IBLEManager.RetrieveDevices(List{Guid})">RetrieveDevices</inheritdoc>
        public Task<List<IBLEDevice>> RetrieveDevices(List<Guid> serviceUUIDs)
        {
            // Guard for the precondition set by Initialize.
            if (!_initialized)
            {
                throw new InvalidOperationException($"'{GetType().Name}' has not been initialized. " +
                                                    $"Please call {GetType().Name}.Initialize() first.");
            }

            List<IBLEDevice> devices = new List<IBLEDevice>();

            // Asking for all four GATT profile states returns every device the manager knows for
            // GATT, whether connected or not.
            var bondedDevices = this._bluetoothManager.GetDevicesMatchingConnectionStates(ProfileType.Gatt,
                                                   new[] { (int)global::Android.Bluetooth.ProfileState.Disconnected,
                    (int)global::Android.Bluetooth.ProfileState.Connecting,
                    (int)global::Android.Bluetooth.ProfileState.Connected,
                    (int)global::Android.Bluetooth.ProfileState.Disconnecting });

            foreach (var device in bondedDevices)
            {
                // Every returned device is wrapped and cached before filtering, even one that is
                // then left out of the result.
                BLEDroidDevice candidateDevice = this.GetCachedBleDroidDevice(device);
                // A null or empty list means no filtering. Otherwise the device's cached service
                // UUIDs must include one of the requested UUIDs. When the device reports no UUIDs,
                // the address check below decides instead.
                if (serviceUUIDs != null && serviceUUIDs.Count > 0)
                {
                    ParcelUuid[] serviceUuids = device.GetUuids();
                    if (serviceUuids != null)
                    {
                        // Guid.Parse accepts the Java UUID text form, for example
                        // 0000180f-0000-1000-8000-00805f9b34fb, so both sides compare as Guids.
                        if (serviceUuids.Any(pu => serviceUUIDs.Contains(Guid.Parse(pu.Uuid.ToString())))) //If any of the provided service uuid's match, then work!
                        {
                            devices.Add(candidateDevice);
                        }
                    }
                    else
                    {
                        if (IsGNMacOUI(device.Address))
                        {
                            devices.Add(candidateDevice);
                        }
                    }
                }
                else
                {
                    devices.Add(candidateDevice);
                }
            }

            // All work is synchronous, so the task is already completed when returned.
            return Task.FromResult(devices);
        }

        /// <summary>
        /// Checks whether the the provided MAC address contains our internal associated oui, i.e. part of our assigned MAC hardware bit range
        /// </summary>
        private bool IsGNMacOUI(string bluetoothDeviceMacAddress)
        {
            // The comparison ignores case and uses Contains, so the OUI string can match anywhere
            // in the address text, not only at its start.
            return bluetoothDeviceMacAddress.ToUpperInvariant().Contains(BLEConstants.GNBluetoothMacOUI.ToUpperInvariant());
        }

        ///<inheritdoc cref="IBLEManager.Initialize">Initialize</inheritdoc>
        public void Initialize()
        {
            // Repeated calls return at once. _initialized is set even when Bluetooth is missing,
            // so later calls pass the guards while State reports Unsupported.
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            // "bluetooth" is the Android system service name for BluetoothManager; the as-cast
            // yields null when the service is absent.
            _bluetoothManager = _context.GetSystemService("bluetooth") as BluetoothManager;
            if (_bluetoothManager != null)
            {
                _bluetoothAdapter = _bluetoothManager.Adapter;
                if (_bluetoothAdapter != null)
                {
                    RegisterBroadcastReceivers();
                }
                else
                {
                    logger.Error("Bluetooth adapter is not available on this device");
                }
            }
            else
            {
                logger.Error("Bluetooth is not available on this device");
            }
        }

        /// <summary>
        /// This will scan for your devices. For each found device the 
        /// provided callback will have one of its methods invoked.
        /// Only new devices are passed to the callback, which means that you will
        /// not be informed about devices that is already found.
        /// 
        /// >> NOTE: This function will always return immediately, and then call
        ///  the callback method based on the outcome of the scan.
        ///  
        /// The caller MAY call StopScanning() to abort the search early.
        /// 
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="serviceUUIDs">List of service UUIDs to search for (no effect on Android)</param>

        public void StartScanning(FoundScannedDevice callback, List<Guid> serviceUUIDs)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException($"'{GetType().Name}' has not been initialized. " +
                                                    $"Please call {GetType().Name}.Initialize() first.");
            }

            // Without an adapter the call is a no-op.
            if (_bluetoothAdapter != null)
            {
                // An active scan is stopped first, which also clears the advertisement cache, so a
                // new scan starts from fresh packages.
                if (_foundScanCallback != null)
                {
                    StopScanning();
                }

                _foundScanCallback = callback;
                if (_foundScanCallback != null && _bluetoothAdapter.BluetoothLeScanner != null)
                {
                    _scanForServices = serviceUUIDs;
                    // The scan starts with default settings and no filters, so serviceUUIDs is
                    // only stored. ShouldScanResultBeDeliveredToCallback does the filtering in
                    // OnLeScan.
                    _bluetoothAdapter.BluetoothLeScanner.StartScan(_scanBack);
                }
            }
        }

        ///<inheritdoc cref="IBLEManager.StopScanning">StopScanning</inheritdoc>
        public void StopScanning()
        {
            // The scanner is null while the adapter is off, and in that case only the local state
            // below is reset.
            if (_bluetoothAdapter?.BluetoothLeScanner != null)
            {
                _bluetoothAdapter.BluetoothLeScanner.StopScan(_scanBack);
            }
            _foundScanCallback = null;
            // Dropping cached packages means the next scan parses each device's advertisement into
            // a new package.
            _advertisementScanCache.Clear();
        }

        /// <inheritdoc cref="BLEDroidScanCallback.OnLeScan"/>
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord,
            int advertisementFlags, bool isConnectable)
        {
            // Invoked by BLEDroidScanCallback for each scan result. Every result that passes the
            // filter reaches the callback, including repeats from a device already reported,
            // together with the device's reused package and the current RSSI.
            try
            {
                BLEDroidDevice foundDevice = this.GetCachedBleDroidDevice(device);
                BLEAdvertisementPackage advertisementPackage;

                logger.Trace("OnLeScan {0} {1} record={2}", foundDevice.UUID, rssi, scanRecord);
                // Gets or creates the package held for this device's Guid, then parses this
                // result's raw record into it.
                advertisementPackage = GetAdvertismentPackageForDevice(foundDevice.UUID);
                advertisementPackage.ParseCompleteAdvertisementPackage(scanRecord);
                // The flags are replaced on every result, so they always reflect the latest
                // advertisement.
                advertisementPackage.AdvertisementFlags = new BLEAdvertisementFlags(advertisementFlags)
                {
                    IsConnectable = isConnectable
                };

                logger.Trace("OnLeScan requires fast connect: {0}, ShortDeviceID: {1}, IsBondable: {2}",
                    advertisementPackage.ShouldReadFittingData,
                    advertisementPackage.ShortDeviceId, advertisementPackage.AdvertisementFlags.IsBondable);

                if (ShouldScanResultBeDeliveredToCallback(advertisementPackage))
                {
                    // The null check covers a StopScanning that ran between StartScan and this
                    // result.
                    this._foundScanCallback?.Invoke(foundDevice, advertisementPackage,
                        rssi);
                }
            }
            catch (Exception e)
            {
                // A parse failure drops this result only. The hex dump of the record is built
                // lazily, only if the log writes it.
                logger.Error(e, "Error parsing ADV {0}", new LogArgumentDeferred(() => BitConverter.ToString(scanRecord)));
            }
        }

        /// <summary>
        /// Packages whose IsGnProvider is set always pass. Any other package passes only when its
        /// service list contains GNService or OTCService; otherwise it is dropped.
        /// </summary>
        private static bool ShouldScanResultBeDeliveredToCallback(BLEAdvertisementPackage package)
        {
            if (!package.IsGnProvider)
            {
                return package.Services.Any(service => service == BLEConstants.GNService || service == BLEConstants.OTCService);
            }

            return true;
        }

        /// <summary>
        /// Ties one package object to a device until StopScanning clears the cache.
        /// </summary>
        private BLEAdvertisementPackage GetAdvertismentPackageForDevice(Guid deviceUUID)
        {
            // Get or create package holder for this device
            if (!_advertisementScanCache.TryGetValue(deviceUUID, out var advertisementPackage))
            {
                advertisementPackage = new BLEAdvertisementPackage();
                _advertisementScanCache.Add(deviceUUID, advertisementPackage);
            }
            return advertisementPackage;
        }

        ///<inheritdoc cref="IBLEManager.IsScanning">IsScanning</inheritdoc>
        public bool IsScanning => _foundScanCallback != null;

        ///<inheritdoc cref="IBLEManager.State">State</inheritdoc>
        public BLEState State
        {
            // Checks are made in order: no adapter gives Unsupported; on API 31 (S) or later, a
            // missing BLUETOOTH_CONNECT or BLUETOOTH_SCAN permission gives NotPermitted; then
            // adapter state On gives PoweredOn. Every other adapter state, including turning on or
            // off, gives PoweredOff. This getter never returns Unknown.
            get
            {
                if (_bluetoothAdapter == null)
                {
                    return BLEState.Unsupported;
                }

                if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                {
                    var notGrantedPermissions = new[] {
                        Android.Manifest.Permission.BluetoothConnect,
                        Android.Manifest.Permission.BluetoothScan }.Any(p => _context.CheckSelfPermission(p) != Permission.Granted);

                    if (notGrantedPermissions)
                        return BLEState.NotPermitted;
                }


                if (_bluetoothAdapter.State == Android.Bluetooth.State.On)
                {
                    return BLEState.PoweredOn;
                }
                return BLEState.PoweredOff;
            }
        }

        ///<inheritdoc cref="IBLEManager.GetStateAsync(CancellationToken)"/>
        public Task<BLEState> GetStateAsync(CancellationToken cancellationToken)
        {
            // The returned task completes with the first state reported: by the check below, by
            // OnStateChanged, or Unknown on cancellation.
            var taskCompletionSource = new TaskCompletionSource<BLEState>();
            cancellationToken.Register(() =>
            {
                States(BLEState.Unknown);
            });

            // Unsubscribes itself so the handler runs at most once per subscription. TrySetResult
            // ignores any later call, such as a cancellation after completion.
            void States(BLEState state)
            {
                OnStateChanged -= States;
                taskCompletionSource.TrySetResult(state);
            }

            OnStateChanged += States;

            var currentState = State;
            // Since State never yields Unknown, this branch always runs, so the task normally
            // completes before it is returned.
            if (currentState != BLEState.Unknown)
            {
                States(currentState);
            }
            return taskCompletionSource.Task;
        }

        ///<inheritdoc cref="IBLEManager.CreateDevice(Guid)"/>
        public IBLEDevice CreateDevice(Guid uuid)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException($"'{GetType().Name}' has not been initialized. " +
                                                    $"Please call {GetType().Name}.Initialize() first.");
            }

            // Converts the Guid back to a MAC address so GetRemoteDevice can build the Android
            // device object without a prior scan.
            BluetoothDevice device = _bluetoothAdapter.GetRemoteDevice(BLEDroidDeviceAddressConverter.GuidToAddress(uuid));
            return GetCachedBleDroidDevice(device);
        }

        /// <summary>
        /// Get-or-add keyed by the Guid derived from the device address, under a lock because GATT
        /// callbacks and main-thread code both call it.
        /// </summary>
        private BLEDroidDevice GetCachedBleDroidDevice(BluetoothDevice device)
        {
            lock (_deviceCache)
            {
                var candidateUUID = BLEDroidDeviceAddressConverter.DeviceToUuid(device);
                if (!this._deviceCache.ContainsKey(candidateUUID))
                {
                    this._deviceCache.Add(candidateUUID, new BLEDroidDevice(this, device));
                }

                return this._deviceCache[candidateUUID];
            }
        }

        /// <summary>
        /// Describes the phone from Build fields: model, OS release, SDK level, codename and radio
        /// firmware version.
        /// </summary>
        public Task<BLEHostInformation> GetHostInformation()
        {
            return Task.FromResult(new BLEHostInformation()
            {
                HostName = Build.Model,
                OSVersion = Build.VERSION.Release,
                OSSDKVersion = Build.VERSION.Sdk,
                OSBuild = Build.VERSION.Codename,
                Version = Build.RadioVersion
            });
        }

        /// <summary>
        /// Adds the action to the device's queue and to the global queue, then starts the global
        /// head if this is the only item or the head has not started yet. For example, adding A to
        /// an empty queue starts A. Adding B while A runs only logs B, which PopAction starts after
        /// A completes.
        /// </summary>
        internal void AddToQueue(BLEDroidDevice device, System.Action action, string actionName = "Unknown")
        {
            lock (_queues)
            {
                logger.Trace("AddToQueue-------------------->");
                var item = new BLEDroidAction(device, action, actionName);

                if (!_queues.TryGetValue(device, out var queue))
                {
                    queue = new ListQueue<BLEDroidAction>();
                    _queues.Add(device, queue);
                }
                queue.Enqueue(item);

                _singleQueue.Enqueue(item);
                logger.Trace("AddToQueue - Items in queue {0}", _singleQueue.Count);

                try
                {
                    if (_singleQueue.Count == 1 || !_singleQueue.Peek().IsStarted)
                    {
                        _singleQueue.Peek().Start();
                        logger.Trace("AddToQueue - started item {0}", _singleQueue.Peek());
                    }
                    else if (_singleQueue.Count > 0)
                    {
                        logger.Trace("AddToQueue - already running: {0}", _singleQueue.Peek());
                    }
                }
                catch (ArgumentOutOfRangeException aex)
                {
                    logger.Error("AddToQueue exception {0}", aex.Message);
                }
                logger.Trace("<--------------- AddToQueue");
            }

        }

        /// <summary>
        /// Called by GATT callbacks once the running operation has a result. It completes the
        /// device's oldest action, removes the global head, and starts the next global item. For
        /// example, [A(dev1), B(dev2)] becomes [B] with B started.
        /// </summary>
        internal void PopAction(BLEDroidDevice device, string callingmethod)
        {
            lock (_queues)
            {
                logger.Trace("PopAction--------------------> {0}", callingmethod);

                // A device with no queue gets an empty one so Dequeue has something to act on; the
                // null-conditional handles a missing action.
                if (!_queues.TryGetValue(device, out var queue))
                {
                    queue = new ListQueue<BLEDroidAction>();
                    _queues.Add(device, queue);
                }
                var action = queue.Dequeue();
                action?.Completed();
                logger.Trace("Finished action {0}", action);

                _singleQueue.Dequeue();
                logger.Trace("Finished action - Items in queue {0}", _singleQueue.Count);

                if (_singleQueue.Count > 0)
                {
                    _singleQueue.Peek().Start();
                    logger.Trace("Started: {0}", _singleQueue.Peek());

                }
                logger.Trace("<---------------PopAction");
            }

        }

        /// <summary>
        /// Removes every pending or running action of the device from the global queue, restarts
        /// whatever is now at the head, and forgets the device's own queue. For example, [A(dev1,
        /// started), B(dev2)] becomes [B], and B is started.
        /// </summary>
        internal void EmptyQueue(BLEDroidDevice device)
        {
            lock (_queues)
            {
                logger.Trace("Will empty queue for {0}", device.UUID);
                // The Where query is lazy; Count runs it before RemoveAll, so the log shows the
                // number of items about to be removed.
                var singlequeue = _singleQueue.Where(e => e.device == device);
                logger.Trace("Got {0} on from queue",singlequeue.Count());

                _singleQueue.RemoveAll(e => e.device == device);

                if (_singleQueue.Count > 0)
                {
                    var top = _singleQueue.Peek();
                    logger.Trace("Top of queue is {0} == started", top.IsStarted);

                    if (!top.IsStarted)
                    {
                        top.Start();
                    }
                }

                _queues.Remove(device);
            }
        }

        /// <summary>
        /// Maps an Android characteristic to the device's wrapper by matching the service Guid,
        /// then the characteristic Guid. It returns null when either is missing from
        /// device.Services or the match is not a BLEDroidCharacteristics.
        /// </summary>
        private BLEDroidCharacteristics FindCharacteristics(BLEDroidDevice device, BluetoothGattCharacteristic characteristic)
        {

            var serviceUUID = Guid.Parse(characteristic.Service.Uuid.ToString());
            var chUUID = Guid.Parse(characteristic.Uuid.ToString());

            var ch = device.Services.Find(e => e.UUID.Equals(serviceUUID))?.Characteristics
                    .Find(e => e.UUID.Equals(chUUID));
            return ch as BLEDroidCharacteristics;
        }

        ///<inheritdoc cref="BluetoothGattCallback.OnCharacteristicChanged">OnCharacteristicChanged</inheritdoc>
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            // The value is copied at callback time, so the posted update uses the notified bytes
            // even if the characteristic object changes before the main thread runs it.
            var data = (byte[])characteristic.GetValue().Clone();
            logger.Trace("{0} OnCharacteristicChanged {1} {2}", gatt.Device.Address, characteristic.Uuid, new LogArgumentDeferred(() => BitConverter.ToString(data)));

            using (var handler = new Handler(Looper.MainLooper))
            {
                // Notifications are not queued operations, so the queue is not popped here.
                handler.Post(() =>
            {
                var ch = FindCharacteristics(GetCachedBleDroidDevice(gatt.Device), characteristic);
                if (ch != null) ch.Data = data;
            });
            }
        }

        private void ResetRetryCount() { _retryCount = _retryMaxCount; }

        ///<inheritdoc cref="BluetoothGattCallback.OnCharacteristicRead">OnCharacteristicRead</inheritdoc>
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic,
            [GeneratedEnum] GattStatus status)
        {
            // A null value becomes an empty array so logging and ReadCompleted always get an
            // array.
            var data = characteristic.GetValue() != null ? (byte[])characteristic.GetValue().Clone() : new byte[0];

            logger.Trace("{0} OnCharacteristicRead  {1} {2} {3}",
                gatt.Device.Address, characteristic.Uuid, status, new LogArgumentDeferred(() => BitConverter.ToString(data)));

            var device = GetCachedBleDroidDevice(gatt.Device);
            var ch = FindCharacteristics(device, characteristic);

            // For a device already disconnected, a failed read is only reported to the
            // characteristic, and the queue is not popped here.
            if (device.State == BLEDeviceState.Disconnected && status != GattStatus.Success)
            {
                using (Handler handler = new Handler(Looper.MainLooper))
                {
                    if (ch != null)
                    {
                        handler.Post(ch.ReadFailed);
                    }
                }
            }
            else
            {
                using (Handler handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(async () =>
                    {
                        if (ch != null)
                        {
                            // Status 130 fails the read at once. Success resets the retry budget
                            // and delivers the bytes. Any other status reissues the read while
                            // retries remain; with the count at 3, three failures retry, and the
                            // fourth fails the read, then disconnects and reconnects.
                            if ((int)status == GATT_WRONG_STATE)
                            {
                                ch.ReadFailed();
                            }
                            else if (status == GattStatus.Success)
                            {
                                ResetRetryCount();
                                ch.ReadCompleted(data);
                            }
                            else
                            {
                                if (_retryCount > 0)
                                {
                                    _retryCount--;
                                    gatt.ReadCharacteristic(characteristic);
                                    // Returning without PopAction keeps this read at the head of
                                    // the queue while its retry is in flight.
                                    return;
                                }
                                else
                                {
                                    ch.ReadFailed();
                                    await device.Disconnect();
                                    // The second argument asks for an automatic connection only
                                    // when the device prefers ConnectionMethod.Auto.
                                    device.Connect(-1, device.PreferredConnectionMethod == BLEDroidDevice.ConnectionMethod.Auto);
                                }
                            }
                        }

                        // Reached after success, wrong-state failure, exhausted retries or a
                        // missing wrapper, so the queue moves on in each of those cases.
                        PopAction(device, "OnCharacteristicRead");
                    });
                }
            }
        }

        ///<inheritdoc cref="BluetoothGattCallback.OnCharacteristicWrite">OnCharacteristicWrite</inheritdoc>
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            byte[] characteristicBytes = characteristic.GetValue() != null ? (byte[])characteristic.GetValue().Clone() : new byte[0];

            logger.Trace("{0} OnCharacteristicWrite  {1} {2} {3}",
                gatt.Device.Address, characteristic.Uuid, status, new LogArgumentDeferred(() => BitConverter.ToString(characteristicBytes)));

            var device = GetCachedBleDroidDevice(gatt.Device);
            var ch = FindCharacteristics(device, characteristic);

            // Same split as reads: a failed write on a disconnected device only notifies the
            // characteristic.
            if (device.State == BLEDeviceState.Disconnected && status != GattStatus.Success)
            {
                using (Handler handler = new Handler(Looper.MainLooper))
                {
                    if (ch != null)
                    {
                        handler.Post(ch.WriteFailed);
                    }
                }
            }
            else
            {
                using (Handler handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(async () =>
                    {
                        if (ch != null)
                        {
                            logger.Trace("{0} Write {1} with {2}", gatt.Device.Address, characteristic.Uuid, status);
                            // Unlike reads, there is no wrong-state shortcut; every failed status
                            // uses the shared retry budget before the write fails and the device
                            // reconnects.
                            if (status == GattStatus.Success)
                            {
                                ResetRetryCount();
                                ch.WriteCompleted();
                            }
                            else
                            {
                                if (_retryCount > 0)
                                {
                                    _retryCount--;
                                    gatt.WriteCharacteristic(characteristic);
                                    // Skipping PopAction keeps this write as the running head
                                    // until its retry reports back.
                                    return;
                                }
                                else
                                {
                                    ch.WriteFailed();
                                    await device.Disconnect();
                                    device.Connect(-1, device.PreferredConnectionMethod == BLEDroidDevice.ConnectionMethod.Auto);
                                }
                            }
                        }

                        PopAction(device, "OnCharacteristicWrite");
                    });
                }
            }
        }

        ///<inheritdoc cref="BluetoothGattCallback.OnConnectionStateChange">OnConnectionStateChange</inheritdoc>
        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            logger.Trace("{0} OnConnectionStateChange GattStatus: {1}, ProfileState: {2}", gatt.Device.Address, status, newState);
            using (Handler handler = new Handler(Looper.MainLooper))
            {
                // On the main thread, the wrapper's state is refreshed first. Any state other than
                // Disconnected stops there. A disconnect always leads to an explicit Disconnect, a
                // two-second wait and a new connection attempt.
                handler.Post(async () =>
            {
                var device = GetCachedBleDroidDevice(gatt.Device);

                // Read before StateChanged runs and used only in the log line below.
                var willReconnect = device.WillReconnect;
                device.StateChanged();

                if (newState != ProfileState.Disconnected)
                {
                    return;
                }

                logger.Trace("{0} Gatt error: {1} {2}", gatt.Device.Address, status, willReconnect);

                await device.Disconnect();
                await Task.Delay(2000);

                // RequestNotSupported forces a direct connection with autoConnect false; other
                // statuses follow the device's preferred connection method.
                if (status == GattStatus.RequestNotSupported) //Trying to connect to already connected?
                {
                    await device.Connect(-1, false);
                }
                else
                {
                    await device.Connect(-1, device.PreferredConnectionMethod == BLEDroidDevice.ConnectionMethod.Auto);
                }
            });
            }
        }

        ///<inheritdoc cref="BluetoothGattCallback.OnDescriptorRead">OnDescriptorRead</inheritdoc>
        public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor,
            [GeneratedEnum] GattStatus status)
        {
            logger.Trace("{0} OnDescriptorRead {1}", gatt.Device.Address, status);
            using (Handler handler = new Handler(Looper.MainLooper))
            {
                // Descriptor reads and writes finish their queued action whatever the status.
                handler.Post(() =>
                {
                    PopAction(GetCachedBleDroidDevice(gatt.Device), "OnDescriptorRead");
                });
            }
        }

        ///<inheritdoc cref="BluetoothGattCallback.OnDescriptorWrite">OnDescriptorWrite</inheritdoc>
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {

            logger.Trace("{0} OnDescriptorWrite {1}", gatt.Device.Address, status);
            using (Handler handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    PopAction(GetCachedBleDroidDevice(gatt.Device), "OnDescriptorWrite");
                });
            }
        }

        ///<inheritdoc cref="BluetoothGattCallback.OnMtuChanged">OnMtuChanged</inheritdoc>
        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status)
        {
            logger.Trace("{0} OnMtuChanged {1} {2}", gatt.Device.Address, mtu, status);
            using (Handler handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    var device = GetCachedBleDroidDevice(gatt.Device);
                    // The queue advances only when the device accepts the MTU response.
                    if (device.OnMTUResponse(mtu))
                    {
                        PopAction(device, "OnMtuChanged");
                    }
                });
            }
        }

        ///<inheritdoc cref="BluetoothGattCallback.OnReadRemoteRssi">OnReadRemoteRssi</inheritdoc>
        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status)
        {
            logger.Trace("{0} OnReadRemoteRssi {1} {2}", gatt.Device.Address, rssi, status);
            var device = GetCachedBleDroidDevice(gatt.Device);
            using (Handler handler = new Handler(Looper.MainLooper))
            {
                // RSSI is reported and the queued request is finished regardless of status.
                handler.Post(() =>
                {
                    device.OnRSSI(rssi);
                    PopAction(device, "OnReadRemoteRssi");
                });
            }
        }

        ///<inheritdoc cref="BluetoothGattCallback.OnReliableWriteCompleted">OnReliableWriteCompleted</inheritdoc>
        public override void OnReliableWriteCompleted(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            // Only logged; it neither notifies a device nor pops the queue.
            logger.Trace("{0} OnReliableWriteCompleted {1}", gatt.Device.Address, status);
        }

        ///<inheritdoc cref="BluetoothGattCallback.OnServicesDiscovered">OnServicesDiscovered</inheritdoc>
        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            logger.Trace("{0} OnServicesDiscovered {1}", gatt.Device.Address, status);
            var device = GetCachedBleDroidDevice(gatt.Device);
            using (Handler handler = new Handler(Looper.MainLooper))
            {
                handler.Post(async () =>
            {
                // Each result uses one unit of the budget before it is checked. From a full count
                // of 3, a first failure leaves 2 and retries, a second leaves 1 and retries, and a
                // third leaves 0 and reports DiscoveryFailed.
                _retryCount--;

                // Success needs both a Success status and at least one service; a null service
                // list counts as failure.
                if (status == GattStatus.Success && gatt.Services?.Count > 0)
                {
                    try
                    {
                        ResetRetryCount();
                        device.DiscoveryDone();
                        PopAction(device, "OnServicesDiscovered");
                        return;
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Exception caught in OnServicesDiscovered");
                        // An exception during completion zeroes the budget, so the code below
                        // reports failure instead of retrying.
                        _retryCount = 0;
                    }
                }

                if (_retryCount > 0)
                {
                    logger.Error("Retrying GATT ServiceDiscovery. Refreshing GATT database");
                    // Clears the device's GATT cache and waits before rediscovering. The action
                    // stays at the queue head, so the next OnServicesDiscovered handles the
                    // outcome.
                    await device.RefreshDeviceCache();
                    await Task.Delay(RefreshGattDbPostDelay);
                    logger.Trace("Attempt new ServiceDiscovery");
                    gatt.DiscoverServices();
                }
                else
                {
                    device.DiscoveryFailed();
                }
            });
            }
        }

        ///<inheritdoc cref="IBLEManager.PublishL2CAPChannel">PublishL2CAPChannel</inheritdoc>
        public Task<int> PublishL2CAPChannel(bool encryptionRequired)
        {
            throw new NotImplementedException("Use of API level 29 features not yet supported in Native SDK");
        }

        private void WaitForL2CapConnection()
        {
            // When AcceptAsync completes, its task is handed to NotifyL2CapConnectionAccepted.
            _bluetoothServerSocket.AcceptAsync().ContinueWith(NotifyL2CapConnectionAccepted);
        }

        private void NotifyL2CapConnectionAccepted(Task<BluetoothSocket> task)
        {
            throw new NotImplementedException("Use of API level 29 features not yet supported in Native SDK");
        }

        private void OpenL2CapServerSocket()
        {
            throw new NotImplementedException("Use of API level 29 features not yet supported in Native SDK");
        }

        ///<inheritdoc cref="IBLEManager.UnpublishL2CAPChannel">UnpublishL2CAPChannel</inheritdoc>
        public async Task UnpublishL2CAPChannel(int psm)
        {
            _bluetoothServerSocket.Close();
        }

        ///<inheritdoc cref="IBLEManager.AcceptedL2CAPChannel">AcceptedL2CAPChannel</inheritdoc>
        public event EventHandler<L2CAPChannelAcceptedArgs> AcceptedL2CAPChannel;

        ///<inheritdoc cref="IBLEManager.PublishService(BLEService)">PublishService</inheritdoc>
        public Task PublishService(BLEService service)
        {
            throw new NotImplementedException();
        }

        ///<inheritdoc cref="IBLEManager.UnpublishService(BLEService)">UnpublishService</inheritdoc>
        public Task UnpublishService(BLEService service)
        {
            throw new NotImplementedException();
        }

        ///<inheritdoc cref="IBLEManager.StartAdvertising">StartAdvertising</inheritdoc>
        public Task StartAdvertising()
        {
            throw new NotImplementedException();
        }

        ///<inheritdoc cref="IBLEManager.StopAdvertising">StopAdvertising</inheritdoc>
        public Task StopAdvertising()
        {
            throw new NotImplementedException();
        }
    }
}
