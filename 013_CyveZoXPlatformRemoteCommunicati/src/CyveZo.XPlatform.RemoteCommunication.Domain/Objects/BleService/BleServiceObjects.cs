/*
 * Message types for one GATT service of a device: commands that ask for its characteristics or its
 * included services, and the responses that carry the results. ServiceCommandBase adds the service
 * UUID to the device command, so each command names a device and a service together. Each response
 * has a parameterless constructor and one that carries an error kind and message.
 */
using System;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService
{
    /// <summary>
    /// A command for one service of a device.
    /// </summary>
    public abstract class ServiceCommandBase : DeviceCommandBase
    {
        public Uuid ServiceId { get; set; }

        /// <summary>
        /// Appends the service id to the base text, e.g. the base text followed by ", ServiceId="
        /// and the UUID.
        /// </summary>
        public override string ToString() => $"{base.ToString()}, ServiceId={ServiceId}";
    }

    public class DiscoverCharacteristicsParameters
    {
        /// <summary>
        /// Empty by default rather than null, so handlers can iterate it without a null check.
        /// </summary>
        public Uuid[] CharacteristicUuids { get; set; } = new Uuid[0];
    }

    public class DiscoverCharacteristicsCommand : ServiceCommandBase
    {
        public DiscoverCharacteristicsParameters Parameters { get; set; } = new DiscoverCharacteristicsParameters();
    }

    public class DiscoverIncludedServicesCommand : ServiceCommandBase
    {
    }

    public class DiscoverCharacteristicsResponse : ResponseBase
    {
        public DiscoverCharacteristicsResponse()
        {
        }

        public DiscoverCharacteristicsResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        /// <summary>
        /// Neither constructor sets it, so it stays null until the responder assigns it, as on an
        /// error response.
        /// </summary>
        public DiscoveredCharacteristics[] Characteristics { get; set; }

        /// <summary>
        /// One entry per characteristic found, pairing its UUID with its property flags.
        /// </summary>
        public class DiscoveredCharacteristics
        {
            public Uuid Uuid { get; set; }

            public CharProperties Properties { get; set; }
        }
    }

    public class DiscoverIncludedServicesResponse : ResponseBase
    {
        public DiscoverIncludedServicesResponse()
        {
        }

        public DiscoverIncludedServicesResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }

        /// <summary>
        /// Also null until assigned; holds the UUIDs of the included services.
        /// </summary>
        public Uuid[] Services { get; set; }
    }
}
