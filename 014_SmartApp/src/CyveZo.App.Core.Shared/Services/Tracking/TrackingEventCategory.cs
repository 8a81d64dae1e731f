/*
 * Lists tracking event category names as string constants with no state or behaviour. A value can
 * differ from its member name; for example, BassMiddleAndTreble is "Bass, Middle And Treble".
 */
namespace SmartApp.Core.Services.Tracking
{
    public class TrackingEventCategory
    {
        public const string Location = "Location";

        public const string Program = "Program";

        public const string ProgramInformation = "Program Information";

        public const string ProgramDataLog = "Program Data Log";

        public const string Volume = "Volume";

        public const string BassMiddleAndTreble = "Bass, Middle And Treble";

        public const string DeviceStatus = "Device Status";

        public const string Settings = "Settings";

        public const string DeviceRegistration = "Device Registration";

        public const string ClinicAssociation = "Clinic Association";

        public const string Account = "Account";
    }

}
