/*
 * Connects a remote command channel to a local BLE manager. Each command name that arrives through
 * remote.OnData is looked up in a dispatch table. The matching handler decodes the payload with
 * MarshallingUtility, calls the manager, a device or a characteristic, and replies through
 * remote.SendCommand with an ON_ command name. Devices learned by scanning, by retrieval or by an
 * explicit UUID are cached by UUID, and their state, bond and name handlers are subscribed once,
 * so later commands that address the same UUID reach the same object. CloseAllDevices undoes every
 * subscription and empties the cache, and after that the proxy ignores incoming data.
 */
namespace BLE.Remote 
{
	using static Common.Logging.LogProvider;
	using Common.Logging;
	using System;
	using System.Collections.Generic;
	using System.IO;

	public class BLEProxy  
    {
		/// <summary>
		/// Logger shared by all instances, used to report malformed payloads and unknown command
		/// names.
		/// </summary>
		private static readonly ILogger logger = LogManager.GetLogger<BLEProxy>();

		/// <summary>
		/// Signature shared by every command handler: the command name and its raw payload bytes.
		/// </summary>
		delegate void CommandHandle(string command, byte[] payload);
		/// <summary>
		/// Dispatch table from command name to handler. Dictionary.Add throws on a duplicate key,
		/// so every Commands request constant registered here must be distinct.
		/// </summary>
		Dictionary<string, CommandHandle> handles = new Dictionary<string, CommandHandle>();

		IBLERemoteChannel remote;
		IBLEManager manager;
		/// <summary>
		/// Cache of every device the remote side may address by UUID. It is filled by scanning, by
		/// RetrieveDevices and by GetDevice, and emptied only by CloseAllDevices.
		/// </summary>
		Dictionary<Guid, IBLEDevice> devices = new Dictionary<Guid, IBLEDevice>();

		public BLEProxy(IBLERemoteChannel remote, IBLEManager manager)
		{
			// The table is filled before the event subscriptions below, so no incoming data can
			// arrive before its handler is registered.
			SetupHandlers();
			this.remote = remote;
			this.manager = manager;

			manager.OnStateChanged += OnStateChange;
			remote.OnData += OnData;
			remote.OnManagerStateChanged += OnManagerStateChanged;
		}

		private void SetupHandlers()
		{
			handles.Add(Commands.INITIALIZE, CommandInitialize);
			handles.Add(Commands.START_SCANNING, CommandStartScanning);
			handles.Add(Commands.STOP_SCANNING, CommandStopScanning);
			handles.Add(Commands.RETRIEVE_DEVICES, CommandRetrieveDevices);
			handles.Add(Commands.CONNECT, CommandConnect);
			handles.Add(Commands.DISCONNECT, CommandDisconnect);
			handles.Add(Commands.REGISTER_FOR_RSSI, CommandRegisterForRSSI);
			handles.Add(Commands.UNREGISTER_FOR_RSSI, CommandUnregisterForRSSI);
			handles.Add(Commands.DISCOVER_SERVICES, CommandDiscoverServices);
			handles.Add(Commands.DISCOVER_CHARACTERISTICS, CommandDiscoverCharacteristics);
			handles.Add(Commands.DISCOVER_DESCRIPTORS, CommandDiscoverDescriptors);
			handles.Add(Commands.ADD_NOTIFY, CommandAddNotify);
			handles.Add(Commands.REMOVE_NOTIFY, CommandRemoveNotify);
			handles.Add(Commands.WRITE, CommandWrite);
			handles.Add(Commands.READ, CommandRead);
			handles.Add(Commands.BOND, CommandBond);
			handles.Add(Commands.MTU, CommandMTU);
			handles.Add(Commands.HOST, CommandHost);
		}

		/// <summary>
		/// Detaches the proxy from the manager, the channel and every cached device, then
		/// disconnects each device. After this call no command is handled and no event is
		/// forwarded.
		/// </summary>
		public void CloseAllDevices()
		{
			manager.OnStateChanged -= OnStateChange;
			manager.StopScanning();
			remote.OnData -= OnData;
			remote.OnManagerStateChanged -= OnManagerStateChanged;

			foreach (var device in devices.Values)
			{
				// The try sits inside the loop, so an exception thrown by one device does not stop
				// the others from being detached and disconnected.
				try
				{
					device.OnDeviceStateChanged -= Device_OnDeviceStateChanged;
					device.OnDeviceBondStateChanged -= FoundDevice_OnDeviceBondStateChanged;
					device.OnDeviceNameChanged -= Device_OnDeviceNameChanged;
					device.Disconnect();
				}
				catch(Exception) { }
			}
			devices.Clear();
		}

		/// <summary>
		/// Reads three consecutive 16-byte UUIDs (device, service, characteristic), which moves
		/// position 48 bytes, in the same order that CharacteristicsToUUID writes them. It returns
		/// null if the device is not cached or the service is not yet in d.Services, but position
		/// has still moved. A payload shorter than 48 bytes throws InvalidDataException.
		/// </summary>
		IBLECharacteristics FindCharacteristics(byte[] data, ref int position)
		{
			Guid deviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
			Guid serviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
			Guid characteristicsUUID = MarshallingUtility.DeserializeUUID(data, ref position);
			if (devices.TryGetValue(deviceUUID, out var d))
			{
				var s = d.Services.Find((e) => e.UUID.Equals(serviceUUID));
				if (s != null)
				{
					return s.Characteristics.Find((e) => e.UUID.Equals(characteristicsUUID));
				}
			}
			return null;
		}

		/// <summary>
		/// Runs synchronously, so a short payload throws into OnData, which logs it. An unknown
		/// device is ignored. Each call adds another subscription, so two registrations give two
		/// ON_RSSI messages per reading until two unregistrations.
		/// </summary>
		private void CommandRegisterForRSSI(string command, byte[] data)
		{
			int position = 0;
			Guid deviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
			if (devices.TryGetValue(deviceUUID, out var d))
			{
				d.OnRSSIReceived += Device_OnRSSIReceived;
			}
		}

		/// <summary>
		/// Reply is the 16-byte device UUID followed by a 4-byte int. The float is truncated toward
		/// zero, so -67.8 is sent as -67.
		/// </summary>
		void Device_OnRSSIReceived(IBLEDevice device, float rssi)
		{
			MemoryStream ms = new MemoryStream();

			var bytes = MarshallingUtility.SerializeUUID(device.UUID);
			ms.Write(bytes, 0, bytes.Length);

			bytes = BitConverter.GetBytes((int)rssi);
			ms.Write(bytes, 0, bytes.Length);

			remote.SendCommand(Commands.ON_RSSI, ms.ToArray());
		}

		private void CommandUnregisterForRSSI(string command, byte[] data)
		{
			int position = 0;
			Guid deviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
			if (devices.TryGetValue(deviceUUID, out var d))
			{
				d.OnRSSIReceived -= Device_OnRSSIReceived;
			}
		}

		/// <summary>
		/// This handler is async void, so an exception it throws does not reach the catch in
		/// OnData. Malformed payloads are therefore caught here and logged.
		/// </summary>
		private async void CommandDiscoverServices(string command, byte[] data)
		{
			int position = 0;
			Guid deviceUUID;
			List<Guid> services;
			try
			{
				deviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
				services = MarshallingUtility.DeserializeUUIDList(data, ref position);
			}
			catch (InvalidDataException)
			{
				logger.Warn("Malformed payload for command {0}", command);
				return;
			}
			if (devices.TryGetValue(deviceUUID, out var d))
			{
				try {
					// The requested list may be empty. Whatever the device returns is echoed as
					// device UUID, 4-byte count, then 16 bytes per service, so two services give a
					// reply of 16 + 4 + 32 = 52 bytes.
					var result = await d.DiscoverServices(services);
					MemoryStream ms = new MemoryStream();

					//uuid of the device the services belong to
					var bytes = MarshallingUtility.SerializeUUID(deviceUUID);
					ms.Write(bytes, 0, bytes.Length);

					//follow up are the service uuids
					bytes = BitConverter.GetBytes(result.Count);
					ms.Write(bytes, 0, bytes.Length);
					foreach (var s in result)
					{
						bytes = MarshallingUtility.SerializeUUID(s.UUID);
						ms.Write(bytes, 0, bytes.Length);
					}

					remote.SendCommand(Commands.ON_DISCOVER_SERVICES_COMPLETED, ms.ToArray());
				}
				catch(BLEDeviceDisconnectedException) { }
			}
		}

		/// <summary>
		/// Works only for a service already present in d.Services, normally after an earlier
		/// DiscoverServices. An unknown device or service produces no reply at all.
		/// </summary>
		private async void CommandDiscoverCharacteristics(string command, byte[] data)
		{
			int position = 0;
			Guid deviceUUID;
			Guid serviceUUID;
			List<Guid> characteristics;
			try
			{
				deviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
				serviceUUID = MarshallingUtility.DeserializeUUID(data, ref position);
				characteristics = MarshallingUtility.DeserializeUUIDList(data, ref position);
			}
			catch (InvalidDataException)
			{
				logger.Warn("Malformed payload for command {0}", command);
				return;
			}

			if (devices.TryGetValue(deviceUUID, out var d))
			{
				var s = d.Services.Find((e) => e.UUID.Equals(serviceUUID));
				if (s != null)
				{
					try {
						var result = await s.DiscoverCharacteristics(characteristics);
						MemoryStream ms = new MemoryStream();

						//uuid of the device and service the characteristics belong to
						var bytes = MarshallingUtility.SerializeUUID(deviceUUID);
						ms.Write(bytes, 0, bytes.Length);
						bytes = MarshallingUtility.SerializeUUID(serviceUUID);
						ms.Write(bytes, 0, bytes.Length);

						//follow up are the characteristic uuids
						bytes = BitConverter.GetBytes(result.Count);
						ms.Write(bytes, 0, bytes.Length);
						foreach (var c in result)
						{
							bytes = MarshallingUtility.SerializeUUID(c.UUID);
							ms.Write(bytes, 0, bytes.Length);

							bytes = BitConverter.GetBytes(Convert.ToInt32(c.Properties));
							ms.Write(bytes, 0, bytes.Length);
						}

						remote.SendCommand(Commands.ON_DISCOVER_CHARACTERISTICS_COMPLETED, ms.ToArray());
					}
					catch(BLEDeviceDisconnectedException) { }
				}
			}
		}

		private void CommandDiscoverDescriptors(string command, byte[] data)
		{
		}

		/// <summary>
		/// Runs synchronously, so malformed ids surface in OnData. Characteristic events allow
		/// repeated subscription, so AddNotify twice means two ON_NOTIFY messages per change.
		/// </summary>
		private void CommandAddNotify(string command, byte[] data)
		{
			int position = 0;
			var c = FindCharacteristics(data, ref position);
			if (c != null)
			{
				c.OnCharacteristicChanged += OnNotify;
			}
		}

		/// <summary>
		/// Payload is the 48-byte id triple followed by the characteristic's current data bytes,
		/// with no length prefix. The receiver takes everything after byte 48 as the value.
		/// </summary>
		private void OnNotify(IBLECharacteristics c)
		{
			var ms = new MemoryStream();
			CharacteristicsToUUID(c, ms);
			ms.Write(c.Data, 0, c.Data.Length);

			remote.SendCommand(Commands.ON_NOTIFY, ms.ToArray());
		}

		private void CommandRemoveNotify(string command, byte[] data)
		{
			int position = 0;
			var c = FindCharacteristics(data, ref position);
			if (c != null)
			{
				c.OnCharacteristicChanged -= OnNotify;
			}
		}

		/// <summary>
		/// Payload layout is the 48-byte id triple, then the raw value filling the rest of the
		/// message. For example, a 52-byte payload writes 4 bytes.
		/// </summary>
		private async void CommandWrite(string command, byte[] data)
		{
			int position = 0;
			IBLECharacteristics c;
			try
			{
				c = FindCharacteristics(data, ref position);
			}
			catch (InvalidDataException)
			{
				logger.Warn("Malformed payload for command {0}", command);
				return;
			}
			try
			{
				if (c != null)
				{
					// position is 48 here, because FindCharacteristics has consumed three UUIDs.
					var bytes = new byte[data.Length - position];
					Array.Copy(data, position, bytes, 0, bytes.Length);

					await c.Write(bytes);
					var ms = new MemoryStream();
					CharacteristicsToUUID(c, ms);

					// Success is acknowledged with only the id triple. A BLEDeviceException from
					// Write sends the same triple under ON_WRITE_FAILED instead.
					remote.SendCommand(Commands.ON_WRITE, ms.ToArray());
				}
			}
			catch (BLEDeviceException)
			{
				var ms = new MemoryStream();
				CharacteristicsToUUID(c, ms);

				remote.SendCommand(Commands.ON_WRITE_FAILED, ms.ToArray());
			}
		}

		/// <summary>
		/// Mirrors CommandWrite. After Read completes, the reply carries the id triple plus c.Data.
		/// A BLEDeviceException turns the reply into ON_READ_FAILED with just the ids.
		/// </summary>
		private async void CommandRead(string command, byte[] data)
		{
			int position = 0;
			IBLECharacteristics c;
			try
			{
				c = FindCharacteristics(data, ref position);
			}
			catch (InvalidDataException)
			{
				logger.Warn("Malformed payload for command {0}", command);
				return;
			}
			try
			{
				if (c != null)
				{
					await c.Read();
					var ms = new MemoryStream();
					CharacteristicsToUUID(c, ms);
					ms.Write(c.Data, 0, c.Data.Length);

					remote.SendCommand(Commands.ON_READ, ms.ToArray());
				}
			}
			catch (BLEDeviceException)
			{
				var ms = new MemoryStream();
				CharacteristicsToUUID(c, ms);

				remote.SendCommand(Commands.ON_READ_FAILED, ms.ToArray());
			}
		}

		void CommandInitialize(string command, byte[] data)
		{
			manager.Initialize();
		}

		/// <summary>
		/// The payload is a UUID list of service filters, where a zero count gives an empty list.
		/// FoundScannedDevice is called back for each advertisement. A malformed list throws into
		/// OnData, because this handler is synchronous.
		/// </summary>
		void CommandStartScanning(string command, byte[] data)
		{
			int position = 0;
			List<Guid> services = MarshallingUtility.DeserializeUUIDList(data, ref position);
			manager.StartScanning(FoundScannedDevice, services);
		}

		void CommandStopScanning(string command, byte[] data)
		{
			manager.StopScanning();
		}

		/// <summary>
		/// Reply is a 4-byte count followed by each device serialized as name string, UUID and
		/// state string. The local list shadows the devices field, which is why the cache is
		/// reached through this.devices.
		/// </summary>
		private async void CommandRetrieveDevices(string command, byte[] data)
		{
			var ms = new MemoryStream();

			int position = 0;
			List<System.Guid> devices;
			try
			{
				devices = MarshallingUtility.DeserializeUUIDList(data, ref position);
			}
			catch (InvalidDataException)
			{
				logger.Warn("Malformed payload for command {0}", command);
				return;
			}
			var foundDevices = await manager.RetrieveDevices(devices);

			byte[] bytes = BitConverter.GetBytes(foundDevices.Count);
			ms.Write(bytes, 0, bytes.Length);

			foreach (var fd in foundDevices)
			{
				//keep a memory of this device for remote calls
				if (!this.devices.ContainsKey(fd.UUID))
                {
					this.devices.Add(fd.UUID, fd);
					fd.OnDeviceStateChanged += Device_OnDeviceStateChanged;
					fd.OnDeviceBondStateChanged += FoundDevice_OnDeviceBondStateChanged;
					fd.OnDeviceNameChanged += Device_OnDeviceNameChanged;
				}

				bytes = MarshallingUtility.SerializeDevice(fd);
				ms.Write(bytes, 0, bytes.Length);
			}

			remote.SendCommand(Commands.ON_RETRIEVE_DEVICES, ms.ToArray());
		}

        /// <summary>
        /// Ignores the payload and replies with the five host strings in SerializeHostInformation
        /// order.
        /// </summary>
        private async void CommandHost(string command, byte[] data)
		{
			var hostInfo = await manager.GetHostInformation();
			remote.SendCommand(Commands.ON_HOST_INFORMATION, MarshallingUtility.SerializeHostInformation(hostInfo));
		}

		private async void CommandConnect(string command, byte[] data)
		{
			int position = 0;
			Guid uuid;
			try
			{
				uuid = MarshallingUtility.DeserializeUUID(data, ref position);
			}
			catch (InvalidDataException)
			{
				logger.Warn("Malformed payload for command {0}", command);
				return;
			}
			// GetDevice creates and caches a device if needed, so Connect also works for a UUID
			// that was never scanned or retrieved.
			await GetDevice(uuid).Connect();
		}

		/// <summary>
		/// Returns the cached device for uuid, or asks the manager to create one. A created device
		/// is subscribed to state, bond and name changes exactly once and is then cached for later
		/// commands.
		/// </summary>
		private IBLEDevice GetDevice(Guid uuid)
		{
			if (!devices.TryGetValue(uuid, out var device))
			{
				device = manager.CreateDevice(uuid);
				device.OnDeviceStateChanged += Device_OnDeviceStateChanged;
				device.OnDeviceBondStateChanged += FoundDevice_OnDeviceBondStateChanged;
				device.OnDeviceNameChanged += Device_OnDeviceNameChanged;
				devices.Add(uuid, device);
			}
			return device;
		}

		private async void CommandDisconnect(string command, byte[] data)
		{
			int position = 0;
			Guid uuid;
			try
			{
				uuid = MarshallingUtility.DeserializeUUID(data, ref position);
			}
			catch (InvalidDataException)
			{
				logger.Warn("Malformed payload for command {0}", command);
				return;
			}
			await GetDevice(uuid).Disconnect();
		}

		private async void CommandBond(string command, byte[] data)
		{
			int position = 0;
			Guid uuid;
			try
			{
				uuid = MarshallingUtility.DeserializeUUID(data, ref position);
			}
			catch (InvalidDataException)
			{
				logger.Warn("Malformed payload for command {0}", command);
				return;
			}
			await GetDevice(uuid).CreateBond();
		}

		/// <summary>
		/// Payload is a device UUID followed by a 4-byte unsigned MTU read in host byte order. The
		/// reply always carries the UUID and an MTU as a 4-byte int.
		/// </summary>
		private async void CommandMTU(string command, byte[] data)
		{
			int position = 0;
			Guid uuid;
			int mtu;
			try
			{
				uuid = MarshallingUtility.DeserializeUUID(data, ref position);
				if (data.Length - position < 4)
				{
					throw new InvalidDataException("MTU value is missing");
				}
				mtu = (int)BitConverter.ToUInt32(data, position);
			}
			catch (InvalidDataException)
			{
				logger.Warn("Malformed payload for command {0}", command);
				return;
			}
			var device = GetDevice(uuid);

			// No request is made when the value already matches. For example, if 247 is requested
			// while device.MTU is 23, RequestMTU(247) runs and its result is what gets echoed
			// back.
			if (mtu != device.MTU)
			{
				mtu = (int)await device.RequestMTU((uint)mtu);
			}

			var ms = new MemoryStream();
			var b = MarshallingUtility.SerializeUUID(uuid);
			ms.Write(b, 0, b.Length);
			b = BitConverter.GetBytes(mtu);
			ms.Write(b, 0, b.Length);
			remote.SendCommand(Commands.ON_MTU, ms.ToArray());
		}

		private void OnManagerStateChanged(ManagerState state)
		{
		}
		
		/// <summary>
		/// Writes 48 bytes (device, service and characteristic UUID) in the order
		/// FindCharacteristics reads them, so the remote side can match each reply to its request.
		/// </summary>
		internal void CharacteristicsToUUID(IBLECharacteristics characteristics, MemoryStream ms)
        {
			var bytes = MarshallingUtility.SerializeUUID(characteristics.Service.Device.UUID);
			ms.Write(bytes, 0, bytes.Length);

			bytes = MarshallingUtility.SerializeUUID(characteristics.Service.UUID);
			ms.Write(bytes, 0, bytes.Length);

			bytes = MarshallingUtility.SerializeUUID(characteristics.UUID);
			ms.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// The catch sees InvalidDataException only from synchronous handlers. The async handlers
		/// catch their own malformed payloads before their first await. Unknown command names are
		/// logged and dropped.
		/// </summary>
		private void OnData(string command, byte[] data)
		{
			if (handles.TryGetValue(command, out var handle))
			{
				try
				{
					handle(command, data);
				}
				catch (InvalidDataException)
				{
					logger.Warn("Malformed payload for command {0}", command);
				}
			}
			else
			{
				logger.Warn("Could not find a handler for command {0}", command);
			}
		}

		/// <summary>
		/// Callback handed to manager.StartScanning. The device is cached and subscribed only on
		/// first sight, but ON_DEVICE_FOUND with its advertisement and RSSI is sent for every
		/// report.
		/// </summary>
		private void FoundScannedDevice(IBLEDevice foundDevice, BLEAdvertisementPackage advertisementData, int rssi)
		{
			//keep a memory of this device for remote calls
			if (!devices.ContainsKey(foundDevice.UUID))
            {
				devices.Add(foundDevice.UUID, foundDevice);
				foundDevice.OnDeviceStateChanged += Device_OnDeviceStateChanged;
				foundDevice.OnDeviceBondStateChanged += FoundDevice_OnDeviceBondStateChanged;
				foundDevice.OnDeviceNameChanged += Device_OnDeviceNameChanged;
			}
			remote.SendCommand(Commands.ON_DEVICE_FOUND, MarshallingUtility.SerializeFoundDevice(foundDevice, advertisementData, rssi));
		}

		private void FoundDevice_OnDeviceNameChanged(IBLEDevice device)
		{

		}

		/// <summary>
		/// Reply is the device UUID followed by the bond state's enum name as a length-prefixed
		/// UTF-8 string.
		/// </summary>
		private void FoundDevice_OnDeviceBondStateChanged(IBLEDevice device)
		{
			MemoryStream ms = new MemoryStream();

			var bytes = MarshallingUtility.SerializeUUID(device.UUID);
			ms.Write(bytes, 0, bytes.Length);

			bytes = MarshallingUtility.SerializeString(device.BondedState.ToString());
			ms.Write(bytes, 0, bytes.Length);

			remote.SendCommand(Commands.ON_BOND_STATE_CHANGED, ms.ToArray());
		}
		
		/// <summary>
		/// Reply is the device UUID followed by the state's enum name as a length-prefixed string.
		/// </summary>
		private void Device_OnDeviceStateChanged(IBLEDevice device)
		{
			MemoryStream ms = new MemoryStream();

			var bytes = MarshallingUtility.SerializeUUID(device.UUID);
			ms.Write(bytes, 0, bytes.Length);

			bytes = MarshallingUtility.SerializeString(device.State.ToString());
			ms.Write(bytes, 0, bytes.Length);

			remote.SendCommand(Commands.ON_STATE_CHANGED, ms.ToArray());
		}

		/// <summary>
		/// Reply is the device UUID plus its name. SerializeString trims the name and encodes null
		/// like an empty string.
		/// </summary>
		private void Device_OnDeviceNameChanged(IBLEDevice device)
		{
			MemoryStream ms = new MemoryStream();

			var bytes = MarshallingUtility.SerializeUUID(device.UUID);
			ms.Write(bytes, 0, bytes.Length);

			bytes = MarshallingUtility.SerializeString(device.Name);
			ms.Write(bytes, 0, bytes.Length);

			remote.SendCommand(Commands.ON_NAME_UPDATED, ms.ToArray());
		}

		/// <summary>
		/// Forwards the local adapter state as its enum name, with no device UUID, because it
		/// concerns the host rather than a device.
		/// </summary>
		private void OnStateChange(BLEState state)
		{
			remote.SendCommand(Commands.ON_HOST_STATE_CHANGED, MarshallingUtility.SerializeString(state.ToString()));
		}
	}
}
