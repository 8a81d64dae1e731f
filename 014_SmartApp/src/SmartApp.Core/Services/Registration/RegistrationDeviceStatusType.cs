/*
 * Lists the registration states a device can have, with 0 meaning not applicable.
 */
namespace SmartApp.Core.Services.Registration
{
    public enum RegistrationDeviceStatusType
    {
        NotApplicable = 0,
        Available = 1,
        Registered = 2
    }
}
