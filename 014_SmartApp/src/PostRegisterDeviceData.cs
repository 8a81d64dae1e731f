/*
 * Nested string model for registering a device. It holds clinic, recipient and clinician
 * identifiers, the device's serial number and product family, and an event with locus, install
 * date, type and case instructions.
 */
namespace SmartApp.Core.Services.Onboarding
{
    public class PostRegistrationDeviceData
    {
        public string clinicId { get; set; }
        public string recipientId { get; set; }
        public string clinicianId { get; set; }
        public RegisteredDevice device { get; set; }
        public RegistrationEvent registrationEvent { get; set; }
    }

    public class RegisteredDevice
    {
        public string serialNumber { get; set; }
        public string productFamily { get; set; }
    }

    public class RegistrationEvent
    {
        public string locus { get; set; }
        public string installDate { get; set; }
        public string type { get; set; }
        public string caseInstructions { get; set; }
    }
}
