using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.Common.DataStructures;

namespace BLE
{
    public interface IBLEManager
    {
        /// <summary>
        /// Search through the devices marked as known by the operating system list of devices
        /// </summary>
        /// <param name="serviceUUIDs">A list of services UUID to filter for, if left empty all devices will be returned`</param>
        /// <returns>List of BLE Devices found previously and are known by the operating system
        /// </returns>
        Task<List<IBLEDevice>> RetrieveDevices(List<Guid> serviceUUIDs);

        /// <summary>
        /// Initialize the BLE manager.
        /// The method starts searching for a system provided BLE Manager
        /// </summary>
        void Initialize();

        /// <summary>
        /// Start the BLE device scan looking for devices broadcasting 
        /// with the service UUIDs given in the search.
        /// </summary>
        /// <param name="serviceUUIDs">Services that the device should broadcast</param>
        void StartScanning(FoundScannedDevice callback, List<Guid> serviceUUIDs = null);

        /// <summary>
        /// Returns `true` if the BLE Manager is currently scanning for BLE Devices
        /// </summary>
        bool IsScanning { get; }

        /// <summary>
        /// Stop the BLE device scan looking for devices broadcasting 
        /// with the service UUIDs give in the scan.
        /// </summary>
        void StopScanning();

        /// <summary>
        /// Retrieve current state of the BLE System
        /// </summary>
        BLEState State { get; }

        /// <summary>
        /// Retrieve the current BLE State
        /// </summary>
        /// <param name="cancellationToken"> Cancellation token </param>
        /// <returns>Returns the BLE state</returns>
        Task<BLEState> GetStateAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Establishes a connection to the device identified by the uuid 
        /// </summary>
        /// <param name="uuid">Unique identifier of the BLE device</param>
        /// <remarks>The identifier is most commonly known as a MAC address but varies
        /// from platform to platform. For iOS this identifier is a UUID.
        /// Please see platform documentation for detailed explaination of how the
        /// platform handles the identifier.
        /// </remarks>
        /// <returns>BLE Device object with a given identifer</returns>
        IBLEDevice CreateDevice(Guid uuid);

        /// <summary>
        /// Indicate that the BLE System State has changed
        /// </summary>
        event BLE.BLEStateChanged OnStateChanged;

        Task<BLEHostInformation> GetHostInformation();

        PlatformOS Platform { get; }

        /// <summary>
        /// Publishes a L2CAP channel on the local device
        /// </summary>
        /// <remarks>
        /// You can only publish one L2CAP channel on the device per application
        /// </remarks>
        /// <param name="encryptionRequired">Whether the process is encrypted or can be plain</param>
        /// <returns>The PSM assigned to the channel</returns>
        Task<int> PublishL2CAPChannel(bool encryptionRequired);

        /// <summary>
        /// Unpublish the current L2CAP channel from the device
        /// </summary>
        /// <param name="psm">The PSM assigned to the channel to unpublish</param>
        Task UnpublishL2CAPChannel(int psm);
        event EventHandler<L2CAPChannelAcceptedArgs> AcceptedL2CAPChannel;

        Task PublishService(BLE.BLEService service);
        Task UnpublishService(BLE.BLEService service);

        Task StartAdvertising();

        Task StopAdvertising();
    }
}
