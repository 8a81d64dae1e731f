/*
 * Holds the relative REST paths that the mobile agent's service calls use, each a compile-time
 * constant under the same "gnos/api" prefix. None starts with a slash, which matters if they are
 * joined to a base System.Uri, since a leading slash would drop any path on the base address.
 */
namespace CyveZo.XPlatform.CloudAgentMobile
{
    class RestEndPoints
    {

        internal const string RemoteServiceRequest = "gnos/api/rsr";
        /// <summary>
        /// Same resource as RemoteServiceRequest, placed under the "hi" segment; several pairs
        /// below follow this pattern.
        /// </summary>
        internal const string RemoteServiceRequestWithHis = "gnos/api/hi/rsr";
        internal const string ADL = "gnos/api/adl";
        internal const string DeviceRegister = "gnos/api/device/register";
        internal const string DeviceRegisterWithHI = "gnos/api/device/hi";
        internal const string DeviceToken = "gnos/api/device/token";
        internal const string DeviceHistoryRecord = "gnos/api/dhr";
        internal const string MyUsage = "gnos/api/myusage";
        internal const string MyUsageBasedOnHis = "gnos/api/hi/myusage";
        internal const string RemoteOptimizationService = "gnos/api/ros";
        /// <summary>
        /// RFUFeatureService and RFUPackage extend the RFUReleaseNotes path, while RFUStatus sits
        /// under "hi" instead.
        /// </summary>
        internal const string RFUFeatureService = "gnos/api/rfu/feature";
        internal const string HiChallenge = "gnos/api/device/challenge";
        /// <summary>
        /// Extends the HiChallenge path with "/validate".
        /// </summary>
        internal const string ValidateHiChallenge = "gnos/api/device/challenge/validate";
        internal const string RFT = "gnos/api/rft";
        internal const string RFTFirstAndLast = "gnos/api/rft/GetFirstAndLast";
        internal const string RFTBasedOnHis = "gnos/api/hi/rft";
        internal const string Dispenser = "gnos/api/dispenser";
        internal const string Consent = "gnos/api/consent";
        internal const string Patient = "gnos/api/patient";
        internal const string RFUReleaseNotes = "gnos/api/rfu";
        internal const string RFUPackage = "gnos/api/rfu/package";
        internal const string RFUStatus = "gnos/api/hi/rfu";
        internal const string SysDate = "gnos/api/dtsvc";
        /// <summary>
        /// The string, not the constant's name, is what the server receives.
        /// </summary>
        internal const string CohlearPairing = "gnos/api/hi/callanopairing";
        internal const string RFTRatings = "gnos/api/rft/ratings";
        internal const string Telekey = "gnos/api/telekey";
        internal const string HIFactoryReset = "gnos/api/hi/reset";
        internal const string HIMessage = "gnos/api/hi/message";
        internal const string MobileInitializationInfo = "gnos/api/device/initialize";
        internal const string Fitting = "gnos/api/self/fitting";
    }
}
