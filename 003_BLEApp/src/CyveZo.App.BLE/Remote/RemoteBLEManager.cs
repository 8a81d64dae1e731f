/*
 * Acts as a Bluetooth LE manager whose work is done by a remote host reached through an
 * IBLERemoteChannel. Outgoing calls are packed as a command name plus a byte payload and sent with
 * SendCommand. Replies arrive through the channel's OnData event, which looks the command name up
 * in the handles table and passes the payload to a handler that reads it with MarshallingUtility
 * at a moving position. Devices are kept in deviceCache, one RemoteBLEDevice per UUID, so replies
 * update the same objects callers already hold. RetrieveDevices and GetHostInformation wait on a
 * thread-pool thread for a wait handle that the matching reply handler sets. Initialize must be
 * called first: until then State is Unknown, and CreateDevice, StartScanning and any incoming data
 * throw InvalidOperationException.
 */
using Common;
using Common.Logging;
using CyveZo.App.Common.DataStructures;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BLE.Remote
{
    /// <summary>
    /// Class to handle calls, event and data from remote host
    /// </summary>
    internal class RemoteBLEManager : IBLEManager
    {
        /// <summary>
        /// Set once by Initialize and never cleared; it gates CreateDevice, StartScanning, OnData
        /// and the State getter.
        /// </summary>
        bool _initialized;
        private IBLERemoteChannel manager;

        /// <summary>
        /// Callback for scan results; while it is non-null IsScanning reports true, and
        /// StopScanning clears it.
        /// </summary>
        private FoundScannedDevice foundScannedDeviceDelegate;

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RemoteBLEManager>();

        /// <summary>
        /// Maps each incoming command name to its handler; filled once by SetupHandlers, and names
        /// not found here are only logged by OnData.
        /// </summary>
        private Dictionary<string, CommandHandle> handles = new Dictionary<string, CommandHandle>();

        // Wait handles for thread locking of A sync calls
        private EventWaitHandle retrieveDevices = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Released by OnHostInformation and reset by GetHostInformation before it asks the host,
        /// so an earlier reply cannot release a new wait.
        /// </summary>
        private EventWaitHandle hostInformationEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Refilled by each OnRetrieveDevices reply and returned as-is by RetrieveDevices, so
        /// callers receive this same list instance.
        /// </summary>
        private List<IBLEDevice> retrievedDevices = new List<IBLEDevice>();

        /// <summary>
        /// Host information cached after the first reply; while it is non-null, GetHostInformation
        /// returns it without contacting the host.
        /// </summary>
        private BLEHostInformation information;

        // Bluetooth state of the remote host, as it last reported it
        private BLEState hostState = BLEState.On;

        // Cache of Devices
        private Dictionary<Guid, RemoteBLEDevice> deviceCache = new Dictionary<Guid, RemoteBLEDevice>();

        /// <summary>
        /// Setup and initialize manager as wrapper for remote device
        /// </summary>
        /// <param name="manager">Channel for info tranfere</param>
        public RemoteBLEManager(IBLERemoteChannel manager)
        {
            // The table is filled before the channel events are subscribed, so a command arriving
            // at once already finds its handler; Dictionary.Add would throw if a name were listed
            // twice.
            SetupHandlers();

            this.manager = manager;
            this.manager.OnData += OnData;
            this.manager.OnManagerStateChanged += OnManagerStateChanged;
        }

        /// <summary>
        /// Setup handlers of commands
        /// </summary>
        private void SetupHandlers()
        {
            handles.Add("OnDeviceFound", OnDeviceFound);
            handles.Add("OnRSSI", OnRSSI);
            handles.Add("OnStateChanged", OnStateUpdate);
            handles.Add("OnRetrieveDevices", OnRetriveDevicesCompleted);
            handles.Add("OnServiceDiscoveryCompleted", OnDiscoverServices);
            handles.Add("OnCharacteristicsDiscoveryCompleted", OnDiscoverCharacteristics);
            handles.Add("OnDescriptorDiscoveryCompleted", OnDiscoverDescriptors);
            handles.Add("OnRead", OnReadCompleted);
            handles.Add("OnReadFailed", OnReadFailed);
            handles.Add("OnWrite", OnWriteCompleted);
            handles.Add("OnWriteFailed", OnWriteFailed);
            handles.Add("OnNotify", OnNotify);
            handles.Add("OnMTU", OnMTU);
            handles.Add("OnHostInfo", OnHostInformation);
            handles.Add("OnName", OnNameUpdated);
            handles.Add("OnHostStateChanged", OnHostStateChanged);
            handles.Add("OnBondStateChanged", OnBondStateUpdate);
        }

        /// <summary>
        /// Raised with the computed State value on Initialize, on host Bluetooth changes and on
        /// channel state changes; GetStateAsync also subscribes to it.
        /// </summary>
        public event BLEStateChanged OnStateChanged;

        public event EventHandler<L2CAPChannelAcceptedArgs> AcceptedL2CAPChannel;

        /// <summary>
        /// The channel's own state is ignored here; the event reports State, which maps a channel
        /// that is not CONNECTED to BLEState.Off.
        /// </summary>
        private void OnManagerStateChanged(ManagerState state)
        {
            OnStateChanged?.Invoke(State);
        }

        public PlatformOS Platform
        {
            get { return PlatformOS.WEB; }
        }

        /// <summary>
        /// Signature shared by every incoming handler; the command name is passed along, although
        /// the handlers here only read the payload.
        /// </summary>
        delegate void CommandHandle(string command, byte[] payload);

        #region incoming
        /// <summary>
        /// Payload is a 4-byte Int32 count followed by that many serialized devices; for example a
        /// count of 2 moves position from 0 to 4 and then reads two devices, each wrapped through
        /// the cache before the waiting RetrieveDevices call is released.
        /// </summary>
        private void OnRetriveDevicesCompleted(string command, byte[] data)
        {
            retrievedDevices.Clear();
            int position = 0;
            int count = BitConverter.ToInt32(data, position);
            position += 4;
            for (int i = 0; i < count; i++)
            {
                DeviceInfo devInfo = MarshallingUtility.DeserializeDevice(data, ref position, null);
                var device = Wrap(devInfo.UUID);
                device.Name = devInfo.Name;
                // Enum.Parse needs the exact member name of BLEDeviceState and throws
                // ArgumentException for any other string.
                device.UpdateState((BLEDeviceState)Enum.Parse(typeof(BLEDeviceState), devInfo.State));
                retrievedDevices.Add(device);
            }
            // Release wait
            retrieveDevices.Set();
        }

        /// <summary>
        /// Payload starts with the device UUID; the rest is handed to the cached device to parse,
        /// and replies for unknown devices are dropped.
        /// </summary>
        private void OnDiscoverServices(string command, byte[] data)
        {
            int position = 0;
            Guid deviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);

            RemoteBLEDevice device;
            if (deviceCache.TryGetValue(deviceUUID, out device))
                device.OnServiceDiscoveryCompleted(data, ref position);
        }

        /// <summary>
        /// Payload is device UUID, service UUID, then the characteristic data; parsing stops
        /// quietly if either the device or the service is not already known.
        /// </summary>
        private void OnDiscoverCharacteristics(string command, byte[] data)
        {
            int position = 0;
            Guid deviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);

            RemoteBLEDevice device;
            if (deviceCache.TryGetValue(deviceUUID, out device))
            {
                Guid serviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
                RemoteBLEService service =
                    device.Services.Find((IBLEService s) => { return s.UUID.Equals(serviceUUID); }) as RemoteBLEService;


                if (service != null)
                {
                    service.OnCharacteristicsDiscoveryCompleted(data, ref position);
                }
            }
        }

        private void OnDiscoverDescriptors(string command, byte[] data)
        {
            // We dont have any descriptors yet
        }

        /// <summary>
        /// Simple function to reuse find service and characteristics
        /// </summary>
        /// <param name="data"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private RemoteBLECharacteristics FindCharacteristicsFromBytes(byte[] data, ref int position)
        {
            Guid deviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);

            RemoteBLEDevice device;
            if (deviceCache.TryGetValue(deviceUUID, out device))
            {
                Guid serviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
                RemoteBLEService service =
                    device.Services.Find((IBLEService s) => { return s.UUID.Equals(serviceUUID); }) as RemoteBLEService;


                if (service != null)
                {
                    Guid characteristicsUUID = MarshallingUtility.DeserializeUUID(data, ref position);

                    return service.Characteristics.Find((IBLECharacteristics c) => { return c.UUID.Equals(characteristicsUUID); })
                        as RemoteBLECharacteristics;
                }
            }
            return null;
        }

        private void OnReadCompleted(string command, byte[] data)
        {
            int position = 0;
            RemoteBLECharacteristics characteristics = FindCharacteristicsFromBytes(data, ref position);
            if (characteristics != null)
            {
                // The value is everything after the three UUIDs; for example if position ends at
                // 48 in a 52-byte payload, readData gets the last 4 bytes.
                byte[] readData = new byte[data.Length - position];
                Array.Copy(data, position, readData, 0, readData.Length);

                characteristics.OnReadCompleted(true, readData);
            }
        }

        /// <summary>
        /// A failure reply carries only the three UUIDs, and the characteristic is told the read
        /// failed with no data.
        /// </summary>
        private void OnReadFailed(string command, byte[] data)
        {
            int position = 0;
            RemoteBLECharacteristics characteristics = FindCharacteristicsFromBytes(data, ref position);
            if (characteristics != null)
            {
                characteristics.OnReadCompleted(false, null);
            }
        }

        private void OnWriteCompleted(string command, byte[] data)
        {
            int position = 0;
            RemoteBLECharacteristics characteristics = FindCharacteristicsFromBytes(data, ref position);
            if (characteristics != null)
            {
                characteristics.OnWriteCompleted(true);
            }
        }

        private void OnWriteFailed(string command, byte[] data)
        {
            int position = 0;
            RemoteBLECharacteristics characteristics = FindCharacteristicsFromBytes(data, ref position);
            if (characteristics != null)
            {
                characteristics.OnWriteCompleted(false);
            }
        }

        /// <summary>
        /// Same layout as a read reply: three UUIDs followed by the raw notified bytes, copied out
        /// for the characteristic.
        /// </summary>
        private void OnNotify(string command, byte[] data)
        {
            int position = 0;
            RemoteBLECharacteristics characteristics = FindCharacteristicsFromBytes(data, ref position);
            if (characteristics != null)
            {
                byte[] readData = new byte[data.Length - position];
                Array.Copy(data, position, readData, 0, readData.Length);

                characteristics.OnNotify(readData);
            }
        }

        /// <summary>
        /// Payload is the device UUID followed by a 4-byte Int32 MTU, the same layout RequestMTU
        /// sends.
        /// </summary>
        private void OnMTU(string command, byte[] data)
        {
            int position = 0;
            Guid deviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
            RemoteBLEDevice device;
            if (deviceCache.TryGetValue(deviceUUID, out device))
            {
                device.OntMtu(BitConverter.ToInt32(data, position));
            }
        }

        #endregion

        #region Calls for device

        /// <summary>
        /// Request new MTU size
        /// </summary>
        /// <param name="device"></param>
        /// <param name="v"></param>
        internal void RequestMTU(IBLEDevice device, int v)
        {
            // Payload is the serialized device UUID followed by the requested size as a 4-byte
            // Int32; the answer comes back later through OnMTU.
            MemoryStream ms = new MemoryStream();

            byte[] data = MarshallingUtility.SerializeUUID(device.UUID);
            ms.Write(data, 0, data.Length);

            data = BitConverter.GetBytes(v);
            ms.Write(data, 0, data.Length);

            manager.SendCommand("MTU", ms.ToArray());
        }
        #endregion
        #region Calls on manager

        /// <summary>
        /// Completes as soon as State is known, otherwise on the next OnStateChanged, or with
        /// BLEState.Unknown if the token is cancelled first.
        /// </summary>
        public Task<BLEState> GetStateAsync(CancellationToken cancellationToken)
        {
            var taskCompletionSource = new TaskCompletionSource<BLEState>();
            // Cancellation and the state event may both fire; TrySetResult keeps whichever comes
            // first and ignores the other.
            cancellationToken.Register(() => CompleteTask(BLEState.Unknown));

            OnStateChanged += CompleteTask;

            // State is Unknown only before Initialize, so after Initialize the task completes here
            // without waiting.
            if (State != BLEState.Unknown)
                CompleteTask(State);

            return taskCompletionSource.Task;

            // Local method to release Task
            void CompleteTask(BLEState state)
            {
                // The local function unsubscribes itself so the task source is not held by the
                // event after the first result.
                OnStateChanged -= CompleteTask;
                taskCompletionSource.TrySetResult(state);
            }
        }

        /// <summary>
        /// Returns the cached device for this UUID, creating a disconnected, unnamed one on first
        /// use.
        /// </summary>
        public IBLEDevice CreateDevice(Guid uuid)
        {
            if (!_initialized)
                throw new InvalidOperationException($"'{GetType().Name}' has not been initialized. Please call {GetType().Name}.Initialize() first.");

            return Wrap(uuid);
        }

        /// <summary>
        /// Every found device is cached and updated, but the callback runs only while scanning;
        /// results that arrive after StopScanning update the cache without a callback.
        /// </summary>
        private void OnDeviceFound(string command, byte[] data)
        {
            int position = 0;

            FoundDeviceInfo devInfo = MarshallingUtility.DeserializeFoundDevice(data, ref position);

            RemoteBLEDevice device = Wrap(devInfo.UUID);
            device.Name = devInfo.Name;
            device.UpdateRSSI(devInfo.RSSI);
            device.UpdateState((BLEDeviceState)Enum.Parse(typeof(BLEDeviceState), devInfo.State));

            foundScannedDeviceDelegate?.Invoke(device, devInfo.Advertisement, devInfo.RSSI);
        }

        private void OnHostInformation(string command, byte[] date)
        {
            int position = 0;
            information = MarshallingUtility.DeserializeHostInformation(date, ref position);
            hostInformationEvent.Set();
        }

        /// <summary>
        /// Only the first call contacts the host; the thread-pool wait has no timeout and ends when
        /// OnHostInformation sets the event.
        /// </summary>
        public async Task<BLEHostInformation> GetHostInformation()
        {
            if (information == null)
            {
                hostInformationEvent.Reset();
                manager.SendCommand("Host", null);
                await Task.Run(() =>
                {
                    return hostInformationEvent.WaitOne();
                });
            }

            return information;
        }

        /// <summary>
        /// Payload is the device UUID followed by a 4-byte Int32 RSSI; an unknown UUID creates a
        /// new cache entry rather than being dropped.
        /// </summary>
        private void OnRSSI(string command, byte[] data)
        {
            int position = 0;
            Guid uuid = MarshallingUtility.DeserializeUUID(data, ref position);
            var rssi = BitConverter.ToInt32(data, position);
            Wrap(uuid).UpdateRSSI(rssi);
        }

        /// <summary>
        /// Payload is the device UUID followed by a serialized state name that must match a
        /// BLEDeviceState member.
        /// </summary>
        private void OnStateUpdate(string command, byte[] data)
        {
            int position = 0;
            Guid uuid = MarshallingUtility.DeserializeUUID(data, ref position);
            string state = MarshallingUtility.DeserializeString(data, ref position);
            Wrap(uuid).UpdateState((BLEDeviceState)Enum.Parse(typeof(BLEDeviceState), state));
        }
        
        /// <summary>
        /// Stores the host's Bluetooth state, then raises OnStateChanged with State, which still
        /// reports Off while the channel is not CONNECTED.
        /// </summary>
        private void OnHostStateChanged(string command, byte[] data)
        {
            int position = 0;
            hostState = (BLEState)Enum.Parse(typeof(BLEState), MarshallingUtility.DeserializeString(data, ref position));
            OnStateChanged?.Invoke(State);
        }

        /// <summary>
        /// Payload is the device UUID followed by a serialized BLEBondState member name.
        /// </summary>
        private void OnBondStateUpdate(string command, byte[] data)
        {
            int position = 0;
            Guid uuid = MarshallingUtility.DeserializeUUID(data, ref position);
            string state = MarshallingUtility.DeserializeString(data, ref position);
            Wrap(uuid).BondStateChanged((BLEBondState)Enum.Parse(typeof(BLEBondState), state));
        }

        private void OnNameUpdated(string command, byte[] data)
        {
            int position = 0;
            Guid uuid = MarshallingUtility.DeserializeUUID(data, ref position);
            string name = MarshallingUtility.DeserializeString(data, ref position);
            Wrap(uuid).Name = name;
        }

        /// <summary>
        /// Entry point for every reply from the channel; data arriving before Initialize throws
        /// here instead of reaching a handler.
        /// </summary>
        private void OnData(string command, byte[] data)
        {
            if (!_initialized)
                throw new InvalidOperationException($"'{GetType().Name}' has not been initialized. Please call {GetType().Name}.Initialize() first.");

            if (handles.TryGetValue(command, out CommandHandle handle))
            {
                handle(command, data);
            }
            else
            {
                logger.Error("Could not find a handler for command {0}", command);
            }
        }


        /// <summary>
        /// Async call to find connected devices
        /// </summary>
        /// <param name="serviceUUIDs"></param>
        /// <returns></returns>
        public async Task<List<IBLEDevice>> RetrieveDevices(List<Guid> serviceUUIDs)
        {
            // A null or empty service list returns an empty list at once without contacting the
            // host.
            if (serviceUUIDs != null && serviceUUIDs.Count > 0)
            {

                // Reset before sending so the wait below only ends on the reply to this request.
                retrieveDevices.Reset();
                MemoryStream ms = new MemoryStream();

                byte[] data = MarshallingUtility.SerializeUUIDList(serviceUUIDs);
                ms.Write(data, 0, data.Length);

                manager.SendCommand("RetrieveDevices", ms.ToArray());

                // Blocks a thread-pool thread until OnRetrieveDevices sets the handle, then
                // returns the shared retrievedDevices list.
                return await Task<List<IBLEDevice>>.Run(() =>
                {
                    retrieveDevices.WaitOne();
                    return retrievedDevices;
                });
            }
            else
            {
                return new List<IBLEDevice>();
            }
        }

        internal void CreateBond(RemoteBLEDevice device)
        {
            MemoryStream ms = new MemoryStream();

            byte[] data = MarshallingUtility.SerializeUUID(device.UUID);
            ms.Write(data, 0, data.Length);

            manager.SendCommand("Bond", ms.ToArray());
        }

        internal void DiscoverServices(RemoteBLEDevice device, List<Guid> servicesUUID)
        {
            MemoryStream ms = new MemoryStream();

            byte[] data = MarshallingUtility.SerializeUUID(device.UUID);
            ms.Write(data, 0, data.Length);

            data = MarshallingUtility.SerializeUUIDList(servicesUUID);
            ms.Write(data, 0, data.Length);

            manager.SendCommand("DiscoverServices", ms.ToArray());
        }

        internal void DiscoverCharacteristics(RemoteBLEService service, List<Guid> characteristicsUUID)
        {
            MemoryStream ms = new MemoryStream();

            byte[] data = MarshallingUtility.SerializeUUID(service.Device.UUID);
            ms.Write(data, 0, data.Length);

            data = MarshallingUtility.SerializeUUID(service.UUID);
            ms.Write(data, 0, data.Length);

            data = MarshallingUtility.SerializeUUIDList(characteristicsUUID);
            ms.Write(data, 0, data.Length);

            manager.SendCommand("DiscoverCharacteristics", ms.ToArray());
        }

        /// <summary>
        /// Writes device, service and characteristic UUIDs in that order;
        /// FindCharacteristicsFromBytes reads replies back in the same order.
        /// </summary>
        internal void CharacteristicsToUUID(RemoteBLECharacteristics characteristics, MemoryStream ms)
        {
            byte[] data = MarshallingUtility.SerializeUUID(characteristics.Service.Device.UUID);
            ms.Write(data, 0, data.Length);

            data = MarshallingUtility.SerializeUUID(characteristics.Service.UUID);
            ms.Write(data, 0, data.Length);

            data = MarshallingUtility.SerializeUUID(characteristics.UUID);
            ms.Write(data, 0, data.Length);
        }

        internal void AddNotify(RemoteBLECharacteristics characteristics)
        {
            MemoryStream ms = new MemoryStream();

            CharacteristicsToUUID(characteristics, ms);

            manager.SendCommand("AddNotify", ms.ToArray());
        }

        internal void RemoveNotify(RemoteBLECharacteristics characteristics)
        {
            MemoryStream ms = new MemoryStream();

            CharacteristicsToUUID(characteristics, ms);

            manager.SendCommand("RemoveNotify", ms.ToArray());
        }

        internal void Read(RemoteBLECharacteristics characteristics)
        {
            MemoryStream ms = new MemoryStream();

            CharacteristicsToUUID(characteristics, ms);

            manager.SendCommand("Read", ms.ToArray());
        }

        /// <summary>
        /// Payload is the three UUIDs followed directly by the value bytes with no length prefix,
        /// so the receiver takes the rest of the payload as the value.
        /// </summary>
        internal void Write(RemoteBLECharacteristics characteristics, byte[] value)
        {
            MemoryStream ms = new MemoryStream();

            CharacteristicsToUUID(characteristics, ms);

            ms.Write(value, 0, value.Length);

            manager.SendCommand("Write", ms.ToArray());
        }

        /// <summary>
        /// Initialize of BLEClient on remote host
        /// </summary>
        public void Initialize()
        {
            // Repeated calls do nothing, so Initialize is sent to the host at most once per
            // manager.
            if (_initialized)
                return;

            // The flag is set before the command goes out, so replies arriving after it is sent
            // pass OnData's check.
            _initialized = true;
            manager.SendCommand("Initialize", null);

            // Raising the event here releases any GetStateAsync call that was waiting for
            // initialization.
            OnStateChanged?.Invoke(State);
        }
        /// <summary>
        /// Scan for devices with optional Service UUids
        /// </summary>
        /// <param name="callback">Callback for found devices</param>
        public void StartScanning(FoundScannedDevice callback, List<Guid> serviceUUIDs)
        {
            if (!_initialized)
                throw new InvalidOperationException($"'{GetType().Name}' has not been initialized. Please call {GetType().Name}.Initialize() first.");

            // A new scan replaces any earlier callback; a null service list is sent as an empty
            // list.
            foundScannedDeviceDelegate = callback;
            var payload = MarshallingUtility.SerializeUUIDList(serviceUUIDs ?? new List<Guid>());
            manager.SendCommand("StartScanning", payload);
        }

        /// <summary>
        /// Stop Scanning
        /// </summary>
        public void StopScanning()
        {
            // No initialization check here; clearing the delegate makes IsScanning false and stops
            // callbacks from OnDeviceFound.
            manager.SendCommand("StopScanning", null);
            foundScannedDeviceDelegate = null; // We cant accept any more devices
        }

        public bool IsScanning
        {
            get
            {
                return foundScannedDeviceDelegate != null;
            }
        }

        /// <summary>
        /// Get the state of Manager.
        /// </summary>
        public BLEState State
        {
            // Unknown before Initialize, Off while the channel is not CONNECTED, otherwise the
            // host's last reported state, which starts as On until the host reports one.
            get
            {
                if (!_initialized)
                    return BLEState.Unknown;

                return manager.State == ManagerState.CONNECTED ? hostState : BLEState.Off;
            }
        }

        /// <summary>
        /// These device calls send only the serialized device UUID as the payload.
        /// </summary>
        internal void ConnectDevice(RemoteBLEDevice device)
        {
            manager.SendCommand("Connect", MarshallingUtility.SerializeUUID(device.UUID));
        }

        internal void DisconnectDevice(RemoteBLEDevice device)
        {
            manager.SendCommand("Disconnect", MarshallingUtility.SerializeUUID(device.UUID));
        }

        internal void RegisterRSSI(RemoteBLEDevice device)
        {
            manager.SendCommand("RegisterRSSI", MarshallingUtility.SerializeUUID(device.UUID));
        }

        internal void UnregisterRSSI(RemoteBLEDevice device)
        {
            manager.SendCommand("UnregisterRSSI", MarshallingUtility.SerializeUUID(device.UUID));
        }

        /// <summary>
        /// Ensures a single RemoteBLEDevice per UUID: a duplicate UUID returns the cached instance,
        /// and a new one starts unnamed and Disconnected.
        /// </summary>
        private RemoteBLEDevice Wrap(Guid uuid)
        {
            RemoteBLEDevice device;
            if (!deviceCache.TryGetValue(uuid, out device))
            {
                device = new RemoteBLEDevice(this, "", uuid, BLEDeviceState.Disconnected);
                deviceCache.Add(uuid, device);
            }

            return device;
        }
        #endregion Calls on Manager

        #region L2CAP Stuff. Not supported OOTB

        public Task<int> PublishL2CAPChannel(bool encryptionRequired)
        {
            throw new NotImplementedException();
        }

        public Task UnpublishL2CAPChannel(int psm)
        {
            throw new NotImplementedException();
        }

        public Task PublishService(BLEService service)
        {
            throw new NotImplementedException();
        }

        public Task UnpublishService(BLEService service)
        {
            throw new NotImplementedException();
        }

        public Task StartAdvertising()
        {
            throw new NotImplementedException();
        }

        public Task StopAdvertising()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
