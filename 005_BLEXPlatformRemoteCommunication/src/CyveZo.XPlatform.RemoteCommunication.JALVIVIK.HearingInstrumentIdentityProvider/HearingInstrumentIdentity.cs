/*
 * Holds the identity values of one hearing instrument. Each property is set once by the
 * constructor and has no setter, so an instance never changes after construction.
 */
using System;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider
{
    /// <summary>
    /// Who a hearing instrument is, as read from its advertisement.
    /// </summary>
    public class HearingInstrumentIdentity
    {
        public HearingInstrumentIdentity(string serialNumber, int productId, int lastFittedId, Brand brand, Version firmwareVersion,
                                         string hardwarePlatform, DeviceConfiguration deviceConfiguration, int side, int ownNetworkId,
                                         int otherNetworkId, bool isCharging, int deviceOptions, int privateLabel, byte[] rieDetectData)
        {
            SerialNumber = serialNumber;
            ProductId = productId;
            LastFittedId = lastFittedId;
            Brand = brand;
            FirmwareVersion = firmwareVersion;
            HardwarePlatform = hardwarePlatform;
            DeviceConfiguration = deviceConfiguration;
            Side = side;
            OwnNetworkId = ownNetworkId;
            OtherNetworkId = otherNetworkId;
            IsCharging = isCharging;
            DeviceOptions = deviceOptions;
            PrivateLabel = privateLabel;
            // The array is kept as passed, not copied, so later changes made by the caller show
            // through this property.
            RieDetectData = rieDetectData;
        }

        public string SerialNumber { get; }

        /// <summary>
        /// BleIdentifier names a model from a product id and a Brand like these; an id it does not
        /// know gives a name with the brand only.
        /// </summary>
        public int ProductId { get; }

        public int LastFittedId { get; }

        public Brand Brand { get; }

        public Version FirmwareVersion { get; }

        public string HardwarePlatform { get; }

        /// <summary>
        /// Its numeric value picks the configuration token at the end of a BleIdentifier device
        /// name; for example, HighOpen (1) gives "HO".
        /// </summary>
        public DeviceConfiguration DeviceConfiguration { get; }

        /// <summary>
        /// 1 for the left side, 0 for the right.
        /// </summary>
        public int Side { get; }

        public int OwnNetworkId { get; }

        public int OtherNetworkId { get; }

        public bool IsCharging { get; }

        public int DeviceOptions { get; }

        public int PrivateLabel { get; }

        public byte[] RieDetectData { get; }
    }
}
