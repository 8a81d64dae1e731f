using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BLE
{
    public interface IBLEDevice
    {
        event BLE.DeviceStateChanged OnDeviceStateChanged;
        event BLE.RSSINotify OnRSSIReceived;
        event BLE.DeviceBondStateChanged OnDeviceBondStateChanged;
        event BLE.DeviceNameChanged OnDeviceNameChanged;

        string Name { get; }
        Guid UUID { get; }
        uint MTU { get;}
        BLEDeviceState State { get; }

        BLEBondState BondedState { get; }

        List<IBLEService> Services { get; }

        /// <summary>
        /// Connect to the BLE device based on the settings passed in
        /// </summary>
        /// <param name="timeout">Timeout of the connection, the error state 
        /// will be indicated by the response `BLEDevicState` property</param>
        /// <param name="autoConnect">flag to set the connection manager
        /// to attempt to reconnect should the connection be lost</param>
        /// <returns>new state of the device</returns>
        Task<BLE.BLEDeviceState> Connect(int timeout = -1, bool autoConnect = true, CancellationToken cancellationToken = default);

        /// <summary>
        /// Disconnect the BLE Device
        /// </summary>
        /// <returns>new state of the device</returns>
        Task<BLE.BLEDeviceState> Disconnect();

        /// <summary>
        /// Search for BLE services available on the connected device, if
        /// the service UUIDs passed in is null, or empty, then all services will be searched
        /// and returned in the result.
        /// </summary>
        /// <param name="serviceUUIDs">List of service UUIDs to search for, or null</param>
        Task<List<IBLEService>> DiscoverServices(List<Guid> serviceUUIDs = null);

        /// <summary>
        /// Force disconnect and remove any existing bond.
        /// </summary>
        Task RefreshDeviceCache();

        Task<BLEBondState> CreateBond();

        /// <summary>
        /// Request an increase of the MTU (Maximum Transmission Unit).
        /// The MTU defines how big of packets you can send using a characteristics write
        /// More information can be found in BLE ATT Specification 3.2.9
        /// </summary>
        /// <param name="request">Request a new MTU value</param>
        /// <returns>The new MTU negotiated</returns>
        Task<uint> RequestMTU(uint request);

        /// <summary>
        /// Opens a L2CAP Channel to the peripheral.
        /// </summary>
        /// <remarks>
        /// You need to know the PSM from the peripheral before you can open the channels.
        ///
        /// Typically you would first connect to the device, discover characteristics and then issue
        /// a read on a specific characteristic that has the PSM value in. Repreating that PSM value
        /// back to this method to create the connection
        /// </remarks>
        /// <param name="psm">The PSM value to connect to</param>
        /// <returns>The opened channel or null if it failed</returns>
        Task<IBLEL2CAPChannel> OpenL2CAPChannel(int psm);
        
    }
}
