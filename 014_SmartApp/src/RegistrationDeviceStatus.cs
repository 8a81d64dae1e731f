/*
 * Model for a device's registration status: a status string, a country, and an array of clinic
 * hints that each pair a clinic id with a name.
 */
using Newtonsoft.Json;

namespace SmartApp.Core.Services.Onboarding
{
    public class GetRegistrationDeviceStatus
    {
        public string deviceStatus { get; set; }
        public string country { get; set; }
        public ClinicHint[] clinicHint { get; set; }
    }

    public class ClinicHint
    {
        public string clinicId { get; set; }
        public string clinicName { get; set; }
    }

}
