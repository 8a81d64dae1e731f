/*
 * Names the string commands carried on the remote channel. Request names are dispatched by
 * BLEProxy to a handler, and the ON_ names label the replies and events it sends back. Two small
 * holder types keep device data decoded by MarshallingUtility.DeserializeDevice and
 * DeserializeFoundDevice. The strings themselves are the wire identifiers, so both ends must use
 * the same values.
 */
namespace BLE.Remote 
{
    internal class Commands
	{
		internal const string INITIALIZE = "Initialize";
		internal const string START_SCANNING = "StartScanning";
		internal const string STOP_SCANNING = "StopScanning";
		internal const string RETRIEVE_DEVICES = "RetrieveDevices";
		internal const string CONNECT = "Connect";
		internal const string DISCONNECT = "Disconnect";
		internal const string REGISTER_FOR_RSSI = "RegisterRSSI";
		internal const string UNREGISTER_FOR_RSSI = "UnregisterRSSI";
		internal const string DISCOVER_SERVICES = "DiscoverServices";
		internal const string DISCOVER_CHARACTERISTICS = "DiscoverCharacteristics";
		internal const string DISCOVER_DESCRIPTORS = "DiscoverDescriptors";
		internal const string ADD_NOTIFY = "AddNotify";
		internal const string REMOVE_NOTIFY = "RemoveNotify";
		internal const string WRITE = "Write";
		internal const string READ = "Read";
		internal const string BOND = "Bond";
		internal const string MTU = "MTU";
        internal const string HOST = "Host";

		/// <summary>
		/// Reply and event names that the proxy sends back over the channel.
		/// </summary>
		internal const string ON_RETRIEVE_DEVICES = "OnRetrieveDevices";
		internal const string ON_DEVICE_FOUND = "OnDeviceFound";
		internal const string ON_RSSI = "OnRSSI";
        internal const string ON_HOST_STATE_CHANGED = "OnHostStateChanged";
        internal const string ON_STATE_CHANGED = "OnStateChanged";
		internal const string ON_BOND_STATE_CHANGED = "OnBondStateChanged";
		internal const string ON_DISCOVER_SERVICES_COMPLETED = "OnServiceDiscoveryCompleted";
		internal const string ON_DISCOVER_CHARACTERISTICS_COMPLETED = "OnCharacteristicsDiscoveryCompleted";
		internal const string ON_DISCOVER_DESCRIPTORS_COMPLETED = "OnDescriptorDiscoveryCompleted";
		internal const string ON_WRITE = "OnWrite";
		internal const string ON_WRITE_FAILED = "OnWriteFailed";
		internal const string ON_READ = "OnRead";
		internal const string ON_READ_FAILED = "OnReadFailed";
		internal const string ON_NOTIFY = "OnNotify";
		internal const string ON_MTU = "OnMTU";
        internal const string ON_HOST_INFORMATION = "OnHostInfo";
		internal const string ON_NAME_UPDATED = "OnName";
	}

	/// <summary>
	/// Decoded form of SerializeDevice output, with the state kept as its transmitted text rather
	/// than an enum.
	/// </summary>
	internal class DeviceInfo
	{
		internal string Name;
		internal System.Guid UUID;
		internal string State;
	}

	/// <summary>
	/// Adds the advertisement and RSSI that follow the device fields in SerializeFoundDevice
	/// output.
	/// </summary>
	internal class FoundDeviceInfo : DeviceInfo
	{
		internal int RSSI;
		internal BLEAdvertisementPackage Advertisement;
	}
}
