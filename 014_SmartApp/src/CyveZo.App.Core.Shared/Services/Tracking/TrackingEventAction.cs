/*
 * Defines fixed action names for tracking events as string constants. The class has no state or
 * methods; it only gives each action one shared spelling.
 */
namespace SmartApp.Core.Services.Tracking
{
    /// <summary>
    /// Because these are const, their values are copied into consuming assemblies at compile time,
    /// so changing a value requires rebuilding those assemblies.
    /// </summary>
    public class TrackingEventAction
    {
        public const string Add = "Add";

        public const string Update = "Update";

        public const string Delete = "Delete";

        public const string Count = "Count";

        public const string Changed = "Changed";

        public const string Saved = "Saved";

        /// <summary>
        /// The value drops the "Device" prefix, giving just "Connected"; DeviceDisconnected,
        /// DeviceBatteryLow, DeviceFirstfit and DeviceRefit follow the same pattern.
        /// </summary>
        public const string DeviceConnected = "Connected";

        public const string DeviceDisconnected = "Disconnected";

        public const string DeviceRegistrationMenuEnabled = "Device Registration Menu Enabled";

        public const string DeviceBatteryLow = "Battery Low";

        public const string Notifications = "Notifications";

        public const string DeviceFirstfit = "First fit";

        public const string DeviceRefit = "Refit";

        public const string MicrophoneVolumeLeft = "Microphone Volume Left";

        public const string MicrophoneVolumeRight = "Microphone Volume Right";

        public const string StreamingVolumeLeft = "Streaming Volume Left";

        public const string StreamingVolumeRight = "Streaming Volume Right";

        public const string Bass = "Bass";

        public const string Middle = "Middle";

        public const string Treble = "Treble";

        public const string IncompatibleFirmware = "Incompatible Firmware";

        public const string PairingFailed = "Pairing Failed";

        public const string Clinic = "Clinic";

        /// <summary>
        /// The member name keeps its spelling while the value reads "Suggested Clinic". Renaming
        /// the constant affects callers but not the text.
        /// </summary>
        public const string SugestedClinic = "Suggested Clinic";

        public const string UserAccount = "User Account";

        public const string Register = "Register";

        public const string FittingDate = "Fitting Date";

        /// <summary>
        /// The value adds "Finder", giving "Customer Service Clinic Finder".
        /// </summary>
        public const string CustomerServiceClinic = "Customer Service Clinic Finder";

        public const string CustomerServiceRegistration = "Customer Service Registration";

        public const string QrScanResult = "QR Scan Result";

        public const string InternetEnabled = "Internet Enabled";

        public const string Association = "Association";

        /// <summary>
        /// The AccountUnlock values omit "Account", e.g. "Unlock Open". AccountCreate,
        /// AccountLogin, AccountLogout and AccountDelete instead expand to "Account And Devices
        /// ...".
        /// </summary>
        public const string AccountUnlockOpen = "Unlock Open";

        public const string AccountUnlockClose = "Unlock Close";

        public const string AccountUnlockCreate = "Unlock Create";

        public const string AccountUnlockLogin = "Unlock Login";

        public const string AccountCreate = "Account And Devices Create";

        public const string AccountLogin = "Account And Devices Login";

        /// <summary>
        /// Unlike its neighbours, this yields only "Logged In".
        /// </summary>
        public const string AccountLoggedIn = "Logged In";

        public const string AccountLogout = "Account And Devices Logout";

        public const string AccountDelete = "Account And Devices Delete";
    }
}
