/*
 * Wraps a lower-level IBLEDevice as an IBleDevice, routing Connect, Disconnect, DiscoverServices
 * and NegotiateMtu through the owning manager's Invoker and turning BLE device exceptions into
 * contract exceptions. Name and state callbacks are subscribed by Attach during Connect and
 * removed by Deattach when a disconnect arrives; while detached, State always reports
 * Disconnected. RSSI readings are buffered five at a time and averaged to decide when
 * SignalStrengthChanged fires. Discovered services are cached in a list that a disconnect or
 * ForgetServices empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using CyveZo.App.Tracing;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Exceptions;

namespace BLE.XPlatform.RemoteCommunication
{
    internal class XBLEDevice : IBleDevice
    {
        IBLEDevice device;
        int lastAverageRSSI;
        /// <summary>
        /// Holds five raw readings; rssiIndex counts how many are filled.
        /// </summary>
        int[] collectionOfRssi = new int[5];
        int rssiIndex = 0;
        DeviceState lastState;
        List<IBleService> services = new List<IBleService>();
        XBLEManager bleManager;
        bool attached = false;
        readonly ITracer _tracer;

        public XBLEDevice(XBLEManager aOwner, IBLEDevice aDevice)
        {
            bleManager = aOwner;
            device = aDevice;
            // attached is still false here, so lastState starts as Disconnected.
            lastState = State;
            // Blocks the constructor until the tracer lookup task completes.
            var tracerTask = Singleton.Get<ITracer>();
            tracerTask.Wait();
            _tracer = tracerTask.Result;
        }

        public Guid DeviceId => device.UUID;
        /// <summary>
        /// Subtracts the 3-byte ATT header to give the usable payload, e.g. an MTU of 23 yields 20.
        /// </summary>
        public int MtuSize => (int)device.MTU - 3;
        public BLEAdvertisementPackage AdvertisementPackage { get; set; }

        public int Rssi
        {
            get => lastAverageRSSI;
            // The first five calls only fill the buffer; the sixth call does not store its value
            // but resets the index and averages the five stored readings. Average returns a double
            // that the cast truncates toward zero, e.g. -60,-62,-70,-64,-66 gives -64.4, then -64,
            // which is Strong. The event fires only if the strength band changes.
            internal set
            {
                if (rssiIndex < collectionOfRssi.Length)
                {
                    collectionOfRssi[rssiIndex++] = value;
                    return;
                }

                rssiIndex = 0;

                var oldSignalStrenght = SignalStrength;
                lastAverageRSSI = (int)collectionOfRssi.Average();
                if(oldSignalStrenght != SignalStrength) signalStrengthChanged?.Invoke(this, new SignalStrengthChangedEventArgs(SignalStrength));
            }
        }
        public string Name => device.Name;
        public DeviceState State
        {
            get
            {
                // Reports Disconnected before Attach, after Deattach, and for any device state
                // without a case below.
                if (attached)
                {
                    switch (device.State)
                    {
                        case BLEDeviceState.Connected: return DeviceState.Connected;
                        case BLEDeviceState.Disconnected: return DeviceState.Disconnected;
                        case BLEDeviceState.Connecting: return DeviceState.Connecting;
                    }
                }

                return DeviceState.Disconnected;
            }
        }
        public IReadOnlyList<IBleService> Services => services;
        public IBleManager BleManager => bleManager;
        public SignalStrength SignalStrength => GetSignalStrength(lastAverageRSSI);

        public event EventHandler<DisconnectedEventArgs> Disconnected;
        /// <summary>
        /// These accessors discard the handler, so subscribers to these events are never called.
        /// </summary>
        public event EventHandler<MtuSizeChangedEventArgs> MtuSizeChanged { add { } remove { } }
        public event EventHandler<NameChangedEventArgs> NameChanged;
        public event EventHandler<StateChangeEventArgs> StateChanged;
        public event EventHandler<ConnectionParametersUpdateEventArgs> ConnectionParameterUpdate { add { } remove { } }
        public event EventHandler<PacketLengthUpdateEventArgs> PacketLengthUpdate { add { } remove { } }
        event EventHandler<SignalStrengthChangedEventArgs> signalStrengthChanged;

        /// <summary>
        /// Each add subscribes the RSSI handler once more, so with two subscribers each reading
        /// reaches the Rssi setter twice; each remove takes away one copy.
        /// </summary>
        public event EventHandler<SignalStrengthChangedEventArgs> SignalStrengthChanged
        {
            add
            {
                signalStrengthChanged += value;
                device.OnRSSIReceived += Device_OnRSSIReceived;
            }
            remove
            {
                signalStrengthChanged -= value;
                device.OnRSSIReceived -= Device_OnRSSIReceived;
            }
        }

        void Device_OnRSSIReceived(IBLEDevice device, float rssi) => Rssi = (int)rssi;
      
        void Device_OnDeviceNameChanged(IBLEDevice device)
        {
            NameChanged?.Invoke(this, new NameChangedEventArgs(device.Name));
        }

        void Device_OnDeviceStateChanged(IBLEDevice stateDevice)
        {
            // Raised with the previous and current state before lastState is updated, so the old
            // value is still available.
            StateChanged?.Invoke(this, new StateChangeEventArgs(lastState, State));
            lastState = State;

            // Clears the cache and notifies before Deattach, so Disconnected handlers still see
            // the device as attached.
            if (stateDevice.State == BLEDeviceState.Disconnected)
            {
                services.Clear();
                Disconnected?.Invoke(this, new DisconnectedEventArgs(1));
                Deattach();
            }

            if (stateDevice.State == BLEDeviceState.Connected)
            {
                // Ends the trace span that Connect starts.
                _tracer.Finish("LiveAssistance.Connect");
            }
        }

        public Task Connect(System.Threading.CancellationToken token)
        {
            _tracer.CreateAndStart("LiveAssistance.Connect", true);
            _tracer.Log("LiveAssistance.Connect", "XBLEDevice.Connect start");

            
            // Attach runs first so that state callbacks raised by the connection attempt are
            // received. An already connected device gets a synthetic state change instead of a new
            // connection; otherwise the span is finished by the state handler when Connected
            // arrives. Disconnect exceptions become ConnectionException and other device
            // exceptions become BleCommandException.
            return bleManager.Invoker.Invoke<Task>(async () =>
            {
                try
                {
                    Attach();

                    if (device.State == BLEDeviceState.Connected)
                    {
                        Device_OnDeviceStateChanged(device);
                        _tracer.Finish("LiveAssistance.Connect");
                        return;
                    }

                    await device.Connect(-1, true, token);
                }
                catch (BLEDeviceDisconnectedException ex)
                {
                    _tracer.Log("LiveAssistance.Connect", "BLEDeviceDisconnectedException: " + ex.Message);
                    throw new ConnectionException("Could not connect", ex);
                }
                catch (BLEDeviceException ex)
                {
                    _tracer.Log("LiveAssistance.Connect", "BLEDeviceException: " + ex.Message);
                    throw new BleCommandException(ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// Unlike Connect, a disconnect exception here becomes NotConnectedException.
        /// </summary>
        public async Task Disconnect() => await bleManager.Invoker.Invoke(async () =>
        {
            try
            {
                await device.Disconnect();
            }
            catch (BLEDeviceDisconnectedException ex)
            {
                throw new NotConnectedException("Disconnected", ex);
            }
            catch (BLEDeviceException ex)
            {
                throw new BleCommandException(ex.Message, ex);
            }
        });


        public async Task<IEnumerable<IBleService>> DiscoverServices(params Uuid[] uuid)
            => await bleManager.Invoker.Invoke(async () =>
            {
                try
                {
                    // Skips the device round trip when every requested uuid is cached: asking for
                    // A and B with both cached returns two matches, but with only A cached the
                    // count is 1, not 2, so discovery runs. With no uuids, discovery always runs.
                    if (uuid.Length > 0 && services.FindAll(e => uuid.Contains(e.Uuid)) is var found && found.Count == uuid.Length) return found;

                    foreach (var element in await device.DiscoverServices(uuid.Select(e => e.Value).ToList()))
                    {
                        // Adds only services not already cached, so repeated discovery keeps the
                        // existing XBLEService instances and the cache holds no duplicate uuids.
                        if (!services.Any(e => element.UUID == e.Uuid.Value))
                        {
                            services.Add(new XBLEService(this, element));
                        }
                    }
                    // With no filter, the cache list itself is returned.
                    return uuid.Length > 0 ? services.FindAll(e => uuid.Contains(e.Uuid)) : services;
                }
                catch (BLEDeviceDisconnectedException ex)
                {
                    throw new NotConnectedException("Disconnected", ex);
                }
                catch (BLEDeviceException ex)
                {
                    throw new BleCommandException(ex.Message, ex);
                }
            });

        /// <summary>
        /// Only empties the local cache; nothing is sent to the device.
        /// </summary>
        public Task ForgetServices()
        {
            services.Clear();
            return Task.FromResult<object>(null);
        }

        public Task<int> NegotiateMtu() => bleManager.Invoker.Invoke(async () =>
        {
            try
            {
                // Requests 512 and returns the granted MTU minus the 3-byte header, e.g. 247
                // becomes 244.
                var mtu = await device.RequestMTU(512) - 3;
                return (int)mtu;
            }
            catch (BLEDeviceDisconnectedException ex)
            {
                throw new NotConnectedException("Disconnected", ex);
            }
            catch (BLEDeviceException ex)
            {
                throw new BleCommandException(ex.Message, ex);
            }
        });

        /// <summary>
        /// Does nothing and completes at once, whatever the requested length.
        /// </summary>
        public Task UpdatePacketLength(int requestedLength) => Task.FromResult<object>(null);

        /// <summary>
        /// Above -69 is Strong, -78 through -69 is Medium, -79 or below is Weak; e.g. -75 is
        /// Medium. Before the first average, lastAverageRSSI is 0, which is Strong.
        /// </summary>
        SignalStrength GetSignalStrength(int rssi)
        {
            if (rssi <=  -69)
            {
                if (rssi <= -79)
                {
                    return SignalStrength.Weak;
                }
                return SignalStrength.Medium;
            }
            else
            {
                return SignalStrength.Strong;
            }
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription per callback even when Connect is
        /// called repeatedly.
        /// </summary>
        void Attach()
        {
            attached = true;
            device.OnDeviceNameChanged -= Device_OnDeviceNameChanged;
            device.OnDeviceStateChanged -= Device_OnDeviceStateChanged;
            device.OnDeviceNameChanged += Device_OnDeviceNameChanged;
            device.OnDeviceStateChanged += Device_OnDeviceStateChanged;
        }

        /// <summary>
        /// Called from the state handler once the device reports Disconnected.
        /// </summary>
        void Deattach()
        {
            attached = false;
            device.OnDeviceNameChanged -= Device_OnDeviceNameChanged;
            device.OnDeviceStateChanged -= Device_OnDeviceStateChanged;
        }
    } 
}
