/*
 * Immutable registration record for one device, with its status, country, clinic, serial number
 * and side, set once in the constructor.
 */
namespace SmartApp.Core.Services.Registration
{
    public class DeviceRegistrationInfo
    {
        public DeviceRegistrationInfo(
            RegistrationDeviceStatusType deviceStatus,
            string country,
            string clinicName,
            string clinicId,
            string serialNumber,
            Side side)
        {
            this.DeviceStatus = deviceStatus;
            this.Country = country;
            this.ClinicName = clinicName;
            this.ClinicId = clinicId;
            this.SerialNumber = serialNumber;
            this.Side = side;
        }

        /// <summary>
        /// Registered device status
        /// </summary>
        public RegistrationDeviceStatusType DeviceStatus { get; }
        public string Country { get; }
        public string ClinicName { get; }
        public string ClinicId { get; }
        public string SerialNumber { get; }
        public Side Side { get; }
        /// <summary>
        /// True only when the status is Available; every other status blocks registration.
        /// </summary>
        public bool IsPossibleToRegister => this.DeviceStatus == RegistrationDeviceStatusType.Available;
    }
}
