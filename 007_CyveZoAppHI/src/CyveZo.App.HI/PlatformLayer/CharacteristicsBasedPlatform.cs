using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BLE;
using Polly;
using Common;
using Common.Logging;
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI
{
    internal class CharacteristicsBasedPlatform : BasePlatform
    {
        #region Variables

        /// <summary>
        /// Discovered characteristics, keyed by UUID. Cleared on every disconnect so that objects
        /// are rediscovered after a reconnect.
        /// </summary>
        Dictionary<Guid, IBLECharacteristics> characteristics = new Dictionary<Guid, IBLECharacteristics>();

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<CharacteristicsBasedPlatform>();

        #endregion Variables
        internal override void AddDeviceListener(Guid uuid)
        {
            // No-op if the characteristic is not discovered yet.
            // InitializePropertyFromCharacteristics attaches the handler later when listeners
            // exist.
            if (characteristics.TryGetValue(uuid, out IBLECharacteristics c))
            {
                c.OnCharacteristicChanged += this.CharacteristicChanged;
            }
        }

        internal override void RemoveDeviceListener(Guid uuid)
        {
            if (characteristics.TryGetValue(uuid, out IBLECharacteristics c))
            {
                c.OnCharacteristicChanged -= this.CharacteristicChanged;
            }
        }

        public async override Task<byte[]> GetData(Guid uuid)
        {
            var cc = serverDescription.LookupCharacteristicsByUUID(uuid);

            // Lazy discovery through the characteristic's RefName on first access.
            if (!characteristics.ContainsKey(uuid)) {
                await InitializePropertyFromCharacteristics(cc.RefName);
            }

            if (characteristics.ContainsKey(uuid)) {
                var c = characteristics[uuid];
                // A failed read returns null instead of throwing.
                if (await c.Read() == BLEStatusCode.Success)
                { 
                    var data = c.Data;

                    // Characteristics that require a trusted bond are passed through the encoder
                    // after reading.
                    if (cc.TrustedBondRequired) {
                        logger.Debug("{0} Decoded {1}", Device.UUID, c.Name);
                        data = encoder.Decrypt(data);
                    }
                        
                    logger.Trace("{0} Read {1} Value {2}", Device.UUID, c.Name, new LogArgumentDeferred(() => BitConverter.ToString(data)));
                    return data;
                }
                return null;
            }
            else {
                throw new HIUnsupportedException(device);
            }
        }

        /// <summary>
        /// Sets (writes) data to a hearing instrument characteristic.  The UUID has to be for a valid characteristic that is supported on the platform
        /// </summary>
        /// <param name="uuid">UUID.</param>
        /// <param name="data">Data to write, must not be null.</param>
        public async override Task SetData(Guid uuid, byte[] data)
        {
            // Figure out the characteristinc from the UUID
            var cc = serverDescription.LookupCharacteristicsByUUID(uuid);

            if (!characteristics.ContainsKey(uuid)) {
                await InitializePropertyFromCharacteristics(cc.RefName);
            }


            // Perform the write if characteristic is supported
            if (characteristics.ContainsKey(uuid)) {
                // Logged before encryption, so the trace shows the unencrypted value.
                logger.Trace("{0} Write {1} Value {2}", Device.UUID, cc.Name, new LogArgumentDeferred(() => BitConverter.ToString(data)));

                if (cc.TrustedBondRequired)
                {
                    logger.Debug("{0} Encrypt {1}", Device.UUID, cc.Name);
                    data = encoder.Encrypt(data);
                }

                // SafeWrite defaults to false when there is no description.
                await characteristics[uuid].Write(data, cc?.SafeWrite ?? false);
            }
            else
            {
                throw new HIUnsupportedException(device);
            }
        }

        internal override Task InitializeProperty(string name, bool create = true, bool force = false)
        {
            return InitializePropertyFromCharacteristics(name, create, force);
        }

        internal async Task InitializePropertyFromCharacteristics(string name, bool create = true, bool force = false)
        {
            var gc = serverDescription.LookupCharacteristicsByRefName(name);
            // With force set, discovery is attempted even without a server description entry.
            if (gc != null | force)
            {
                var services = await device.DiscoverServices(new List<Guid> { new Guid(gc.Service.UUID) });

                if (services != null && services.Count > 0)
                {
                    var chs = await services[0].DiscoverCharacteristics(new List<Guid> { new Guid(gc.UUID) });

                    if (chs != null && chs.Count > 0)
                    {
                        var bluetoothCharacteristic = chs[0];

                        // The characteristic is cached only if its property type resolves.
                        var type = Type.GetType(gc.AssemblyName);
                        if (type != null)
                        {
                            // The entry is replaced, not kept, because rediscovery after a
                            // reconnect returns a new characteristic object.
                            if (characteristics.ContainsKey(bluetoothCharacteristic.UUID))
                            {
                                characteristics.Remove(bluetoothCharacteristic.UUID);
                            }
                            characteristics.Add(bluetoothCharacteristic.UUID, bluetoothCharacteristic);

                            // With create false, as on reconnect, existing properties are kept and
                            // only listener wiring is restored.
                            if (!properties.TryGetValue(name, out var property) && create)
                            {
                                property = CreateProperty(gc);

                                if (property != null)
                                {
                                    await property.Initialize(this, gc.Name, bluetoothCharacteristic.UUID);
                                    properties.Add(name, property);

                                    if (gc.AutoUpdated)
                                    {
                                        property.OnPropertyChanged += AutoListener;
                                    }
                                }
                            }
                            else
                            {
                                if (listeners.ContainsKey(bluetoothCharacteristic.UUID))
                                {
                                    // The newly discovered characteristic carries no handlers, so
                                    // listeners registered earlier are re-attached here.
                                    bluetoothCharacteristic.OnCharacteristicChanged += CharacteristicChanged;
                                }
                            }
                        }
                        else
                        {
                            logger.Error("Could not lookup {0}", name);
                        }
                    }
                }
            }
            else {
                // This platform don't have support for this characteristic
                properties.Add(name, null);
            }
        }


        public override async Task Read(IHIProperty[] properties, HIProgressReading progress = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (properties != null && properties.Length > 0)
            {
                // Cancellation is checked before the first read and after each one, but not during
                // a read.
                cancellationToken.ThrowIfCancellationRequested();
                int total = properties.Length;
                int completed = 0;

                foreach (var p in properties)
                {
                    if (p != null)
                        await p.Read();

                    cancellationToken.ThrowIfCancellationRequested();

                    completed++;
                    // Null entries still count as completed, so progress always reaches total.
                    progress?.Invoke(this, completed, total);
                }
            }
            else
            {
                // An empty or null array still reports 1 of 1, so callers always see completion.
                progress?.Invoke(this, 1, 1);
            }
        }


        public override Task AddChangeListeners(IHIProperty[] properties, PropertyChanged changeListeners)
        {
            foreach (var p in properties)
            {
                p.OnPropertyChanged += changeListeners;
            }
            return Task.FromResult<object>(null);
        }

        private void AutoListener(IHIProperty e)
        {
        
        }

        internal override void Disconnect()
        {
            // Only notify-capable characteristics are unsubscribed before the cache is cleared.
            foreach (var property in characteristics.Values) {
                if (property.Properties.HasFlag(BLEProperty.Notify)) {
                    property.OnCharacteristicChanged -= CharacteristicChanged;
                }
            }

            characteristics.Clear();           
            base.Disconnect();
        }

        internal IDeEncoder encoder = new PassthroughDeEncoder();

        internal override async Task ReInitializeAfterReconnect()
        {
            if (properties != null)
            {
                // The keys are copied because InitializeProperty can add entries to properties
                // while this loop runs.
                var keys = properties.Keys.ToList();

                foreach (var property in keys)
                {
                    // Names stored as unsupported have no description and are skipped.
                    if (serverDescription.LookupCharacteristicsByRefName(property) != null)
                    {
                        await InitializeProperty(property, false, true);
                    }
                }
            }
        }

        internal override IHIProperty CreateProperty(GATTCharacteristic gc)
        {
            // P5Impl, when it resolves, takes precedence over the description's AssemblyName.
            if (gc.P5Impl != null)
            {
                var type = Type.GetType(gc.P5Impl);
                if (type != null)
                {
                    return (IHIProperty)Activator.CreateInstance(type);
                }
            }

            return base.CreateProperty(gc);
        }

        internal override void Disconnected()
        {
            // Cleared before the base notifies properties, so no stale characteristic is reused
            // after a reconnect.
            characteristics.Clear();
            base.Disconnected();
        }
    }
}
