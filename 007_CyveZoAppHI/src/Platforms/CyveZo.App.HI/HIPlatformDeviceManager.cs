/*
 * Connects to BLE devices and builds one platform object per device by probing its GATT services
 * in a fixed order. The order is the DFU service first, then GN services (handle-based models
 * before characteristic-based ones), then the third-party LEA service. Connect serializes work per
 * device through an async lock taken from a per-device lock table. It caches the initialized
 * platform in a dictionary keyed by device, so later calls return the cached entry. Get reads that
 * cache, and the Disconnect overloads remove entries and close the platform or device.
 */
using BLE;
using CyveZo.App.BLE;
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.GN;
using CyveZo.XPlatform.Security;
using CyveZo.XPlatform.Transform.Parsers;
using CyveZo.XPlatform.Logging;

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;

namespace CyveZo.App.HI
{
	internal class HIPlatformDeviceManager : IHIPlatformDeviceManager
	{
		private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<HIPlatformDeviceManager>();

        /// <summary>
        /// Single-entry lists, so they can be passed to DiscoverServices and their Count compared
        /// with the number of services found.
        /// </summary>
        readonly static List<Guid> dfuServiceUUIDs = new List<Guid>{ BLEConstants.DFUService };
        readonly static List<Guid> gnServiceUUIDs = new List<Guid> { BLEConstants.GNService };
        readonly static List<Guid> p5ServiceUUIDs = new List<Guid> { BLEConstants.P5Service };
        readonly static List<Guid> leaServiceUUIDs = new List<Guid> { BLEConstants.LeaService };

        /// <summary>
        /// Passed unchanged into each HandleBasedPlatform built here; it is null when the factory
        /// was given no key.
        /// </summary>
        internal readonly byte[] baseKey;

		/// <summary>
		/// Cache of initialized platforms; Connect and Get access it under lock(_devices).
		/// </summary>
		private readonly Dictionary<IBLEDevice, IHIPlatform> _devices = new Dictionary<IBLEDevice, IHIPlatform>();
		/// <summary>
		/// One AsyncLock per device, created on first use; the table itself is guarded by
		/// _deviceLocksLock.
		/// </summary>
		private readonly Dictionary<IBLEDevice, Nito.AsyncEx.AsyncLock> _deviceLocks = new Dictionary<IBLEDevice, Nito.AsyncEx.AsyncLock>();
		private readonly Nito.AsyncEx.AsyncLock _deviceLocksLock = new Nito.AsyncEx.AsyncLock();

		public HIPlatformDeviceManager(byte[] key)
		{
			baseKey = key;
		}

		/// <summary>
		/// Returns the cached platform if one exists; otherwise it requests the MTU, probes,
		/// initializes and caches. When no probe matches, nothing is added and Get returns null.
		/// </summary>
		public async Task<IHIPlatform> Connect(IBLEDevice device, List<Guid> serviceUUIDs, CancellationToken token = default(CancellationToken))
		{
			var descriptionManager = await Singleton.Get<IGATTDescriptionManager>();
			var deviceUUIDs = FallbackForServiceUUIDS(serviceUUIDs);
			
			// Holding the device's lock across the cache check and the Add means a second
			// concurrent Connect for the same device waits, then finds the cached entry instead of
			// probing again.
			using (await ExclusiveDeviceLock(device))
			{
				IHIPlatform platform;
				bool known;
				lock (_devices)
					known = _devices.TryGetValue(device,out platform);
				if (!known)
				{
					// We found the device - open it and detect services.
					logger.Trace("{0} connecting for platform", device.UUID);

                    // The MTU is requested before any service discovery takes place.
                    await device.RequestMTU(BLEConstants.NormalMTU);
                    // The order decides the result: a device exposing the DFU service with its two
                    // characteristics becomes a DFU platform even if it also has GN services.
                    platform = (await DetectAndCreateDFUPlatform(device, descriptionManager)) 
                        ?? (await DetectAndCreateHIPlatform(device, descriptionManager, deviceUUIDs))
                        ?? (await DetectAndCreateThirdParty(device, descriptionManager));

                    // Initialize HI platform
                    if (platform != null)
                    {
						// The device is cached only after InitializePlatform returns; if that
						// throws, the device stays uncached and the next Connect probes again.
						await platform.InitializePlatform(device, platform.ServerDescription);
						lock (_devices)
							_devices.Add(device, platform);
					}
				}
			}

			logger.Trace("{0} Returning platform", device.UUID);
			// The result is read through Get after the device lock has been released.
			return Get(device);
		}

		public IHIPlatform Get(IBLEDevice device)
		{
			IHIPlatform platform;
			lock (_devices)
				return _devices.TryGetValue(device, out platform) ? platform : null;
		}

		/// <summary>
		/// Only BasePlatform instances are acted on; any other IHIPlatform passed in is ignored.
		/// </summary>
		public void Disconnect(IHIPlatform platform)
		{
            if (platform is BasePlatform basePlatform)
            {
                if (_devices.ContainsKey(basePlatform.device))
                    _devices.Remove(basePlatform.device);
                    
                basePlatform.Disconnect();
            }
		}

		public void Disconnect(IBLEDevice device)
		{
			if (_devices.ContainsKey(device))
				_devices.Remove(device);
			device.Disconnect();
		}

		/// <summary>
		/// Two-level locking: a short global lock finds or creates the device's gate, and the gate
		/// is then awaited outside that lock, so waiting on one device doesn't block others.
		/// Disposing the returned object releases the gate.
		/// </summary>
		private async Task<IDisposable> ExclusiveDeviceLock(IBLEDevice device)
		{
			Nito.AsyncEx.AsyncLock gate;
			using (await _deviceLocksLock.LockAsync())
			{
				if (!_deviceLocks.TryGetValue(device, out gate))
					_deviceLocks.Add(device, gate = new Nito.AsyncEx.AsyncLock());
			}

			return await gate.LockAsync();
		}

        /// <summary>
        /// A null or empty list falls back to the GN service UUID alone.
        /// </summary>
        private List<Guid> FallbackForServiceUUIDS(List<Guid> serviceUUIDs)
        {
            if (serviceUUIDs == null || !serviceUUIDs.Any())
                return HIPlatformDeviceManager.gnServiceUUIDs;

            return serviceUUIDs;
        }

		private async Task<IHIPlatform> DetectAndCreateHIPlatform(IBLEDevice device, IGATTDescriptionManager descriptionManager, List<Guid> serviceUUIDs)
		{
            logger.Trace("{0} checking GN Services ({1})", device.UUID, string.Join(",", serviceUUIDs));
			
			var gnServices = await device.DiscoverServices(serviceUUIDs);
			if (gnServices.Any())
			{
                logger.Trace("{0} found GN Services", device.UUID);
                // The characteristic-based fallback runs only when no discovered service exposed
                // all three GN characteristics.
                return await DetectAndCreateP6AndLater(device, descriptionManager, gnServices) ?? await DetectAndCreateP5OrEalier(device, descriptionManager, gnServices);
			}
			return null;
		}

        private async Task<IHIPlatform> DetectAndCreateP5OrEalier(IBLEDevice device, IGATTDescriptionManager descriptionManager, List<IBLEService> gnServices)
        {
            // Requires the GN service itself among those found, so a caller's list without it
            // yields null here.
            if (gnServices.Any(s => s.UUID == BLEConstants.GNService))
            {
                logger.Trace("{0} checking P5 Services ({1})", device.UUID, string.Join(",", HIPlatformDeviceManager.p5ServiceUUIDs));

                // Finding the P5 service selects the UniCorm interface and the Palpatine5UniCorn
                // description; otherwise Palpatine5 is used for both.
                var deviceIsUniCorn = (await device.DiscoverServices(HIPlatformDeviceManager.p5ServiceUUIDs)).Any();

                return new CharacteristicsBasedPlatform()
                {
                    InterfaceType = deviceIsUniCorn ? HIInterfaceType.UniCorm : HIInterfaceType.Palpatine5,
                    serverDescription = await descriptionManager.GetDescription(deviceIsUniCorn ? GATTDescriptionPlatform.Palpatine5UniCorn : GATTDescriptionPlatform.Palpatine5)
                };
            }

            return null;
        }

        private async Task<IHIPlatform> DetectAndCreateP6AndLater(IBLEDevice device, IGATTDescriptionManager descriptionManager, List<IBLEService> gnServices)
        {
            foreach (var service in gnServices)
            {
                // A service qualifies only if all three characteristics (command, notify, version)
                // are found; this is checked by count equality.
                var uuids = new List<Guid> { BLEConstants.GNCommand, BLEConstants.GNNotify, BLEConstants.GNVersion };
				var characteristics = await service.DiscoverCharacteristics(uuids);
				if (characteristics.Count == uuids.Count)
				{
					// We found the service - create a platform.
					var versionCharacteristic = characteristics.First(e => e.UUID == BLEConstants.GNVersion);
					await versionCharacteristic.Read();
					// Only the first byte of the version value decides the interface type and the
					// description.
					var versionParser = new GnVersionConverter(versionCharacteristic.Data[0]);
					// A matching service with the OTC UUID selects the OTC description variant;
					// any other service selects the GN variant.
					var descriptionType = service.UUID == BLEConstants.OTCService ? versionParser.ToGattDescriptionOTCPlatform() : versionParser.ToGattDescriptionGNPlatform();
					
					// The flag is false here and true for DFU; every discovered service UUID is
					// passed, not only the one that matched.
					return new HandleBasedPlatform(false, baseKey, gnServices.Select(s => s.UUID).ToList()) { 
						InterfaceType = versionParser.ToHiInterfaceType(),
						serverDescription = await descriptionManager.GetDescription(descriptionType)
					};
				}
            }

            return null;
        }

        private async Task<IHIPlatform> DetectAndCreateThirdParty(IBLEDevice device, IGATTDescriptionManager descriptionManager)
        {
            logger.Trace("{0} checking LEA Services ({1})", device.UUID, string.Join(",", HIPlatformDeviceManager.leaServiceUUIDs));

            var services = await device.DiscoverServices(HIPlatformDeviceManager.leaServiceUUIDs);
            // Requires as many services as UUIDs were requested, which is one here.
            if (services.Count == HIPlatformDeviceManager.leaServiceUUIDs.Count)
            {
                logger.Trace("{0} found LEA Services", device.UUID);

                return new CharacteristicsBasedPlatform()
                {
                    InterfaceType = HIInterfaceType.ThirdParty,
                    serverDescription = await descriptionManager.GetDescription(GATTDescriptionPlatform.NonGN)
                };
            }

            return null;
        }

        private async Task<IHIPlatform> DetectAndCreateDFUPlatform(IBLEDevice device, IGATTDescriptionManager descriptionManager)
        {
            logger.Trace("{0} checking DFU Services ({1})", device.UUID, string.Join(",", dfuServiceUUIDs));

            var dfuServices = await device.DiscoverServices(dfuServiceUUIDs);
            if (dfuServices.Count == dfuServiceUUIDs.Count)
            {
                logger.Trace("{0} found DFU Services", device.UUID);
                foreach (var service in dfuServices)
                {
                    var uuids = new List<Guid> { BLEConstants.DFUCommand, BLEConstants.DFUNotify };
                    var characteristics = await service.DiscoverCharacteristics(uuids);
                    // Both the DFU command and notify characteristics must be present.
                    if (characteristics.Count == uuids.Count)
                    {
                        // We found the service - create a platform.
                        return new HandleBasedPlatform(true, baseKey, dfuServices.Select(s => s.UUID).ToList())
                        {
                            InterfaceType = HIInterfaceType.DFU,
                            serverDescription = await descriptionManager.GetDescription(GATTDescriptionPlatform.Palpatine6DFU)
                        };
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Creates the manager with the key given at construction, which may be null; it declares no
    /// dependencies and asks for early initialization.
    /// </summary>
    public class HIPlatformDeviceManagerFactory : global::Common.IManagerFactory,
		global::Common.ICreator<object>
    {
        private readonly byte[] _key;

        public HIPlatformDeviceManagerFactory(byte[] key = null)
        {
            _key = key;
        }

        public Task<object> CreateInstance()
        {
			return Task.FromResult((object)new HIPlatformDeviceManager(_key));
        }

        public List<Type> Dependencies
        {
            get { return null; }
        }

        public global::Common.ManagerInitializationMode InitializationMode
        {
            get { return global::Common.ManagerInitializationMode.Early; }
        }
    }
}
