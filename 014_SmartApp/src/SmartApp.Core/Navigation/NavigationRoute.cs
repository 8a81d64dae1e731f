/*
 * Declares the navigation targets as static read-only ShellUri values, created once before the
 * class is first used. Each one pairs a route base with a JSON-like payload: its 'View' names the
 * target view and its 'HasAbsoluteRoutePath' flag marks absolute routes. ShellUri joins the two
 * into Path, so HomeView.Path is "//home?payload={'HasAbsoluteRoutePath' : 'true', 'View' :
 * 'HomeView'}". Base paths come in three forms: a named '//route' with the flag true, an empty
 * string, or a bare '//'. The last two carry the flag false. Where base paths match, the payload
 * keeps the ShellUris distinct.
 */
namespace SmartApp.Core
{
    /// <summary>
    /// All possible views in the system
    /// </summary>
    public static class NavigationRoute
    {
        /// <summary>
        /// Absolute URIs
        /// </summary>
        public static readonly ShellUri HomeView = new ShellUri("//home", "{'HasAbsoluteRoutePath' : 'true', 'View' : 'HomeView'}");

        /// <summary>
        /// With an empty base path, Path starts directly with '?payload=', so the payload alone
        /// identifies the view.
        /// </summary>
        public static readonly ShellUri LocateDevicesView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'LocateDevicesView'}");
        public static readonly ShellUri LocateDeviceOnMapView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'LocateDeviceOnMapView'}");
        public static readonly ShellUri OnlineSupportView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'OnlineSupportView'}");

        /// <summary>
        /// The About group shares the empty base; only the 'View' value in the payload tells them
        /// apart.
        /// </summary>
        public static readonly ShellUri AboutView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'AboutView'}");
        public static readonly ShellUri TermsOfUseView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'TermsOfUseView'}");
        public static readonly ShellUri AttributionView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'AttributionView'}");
        public static readonly ShellUri AboutAppView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'AboutAppView'}");
        public static readonly ShellUri AnalyticsView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'AnalyticsView'}");
        public static readonly ShellUri RegulatoryView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'RegulatoryView'}");

        /// <summary>
        /// An absolute route like HomeView, with the named path '//guidedconnect' and the flag
        /// 'true'.
        /// </summary>
        public static readonly ShellUri GuidedConnectView = new ShellUri("//guidedconnect", "{'HasAbsoluteRoutePath' : 'true', 'View' : 'GuidedConnectView'}");

        /// <summary>
        /// '{0}' is a positional placeholder in the payload text for the program id; ShellUri
        /// stores it as literal text.
        /// </summary>
        public static readonly ShellUri ProgramPlusIconSelectionView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'ProgramPlusIconSelectionView', 'ProgramId' : '{0}'}");
        /// <summary>
        /// There are two placeholders, in order: '{0}' for ProgramId and '{1}' for ProgramIconPath.
        /// </summary>
        public static readonly ShellUri ProgramPlusLocationEditView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'ProgramPlusLocationEditView', 'ProgramId' : '{0}', 'ProgramIconPath' : '{1}'}");
        public static readonly ShellUri DualEqualizerView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'DualEqualizerView', 'ProgramId' : '{0}'}");
        public static readonly ShellUri EqualizerView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'EqualizerView', 'ProgramId' : '{0}'}");

        /// <summary>
        /// WelcomeView and TermsAgreementView are absolute; PrivacyView, which comes between them,
        /// is not.
        /// </summary>
        public static readonly ShellUri WelcomeView = new ShellUri("//welcome", "{'HasAbsoluteRoutePath' : 'true', 'View' : 'WelcomeView'}");
        public static readonly ShellUri TermsAgreementView = new ShellUri("//termsagreement", "{'HasAbsoluteRoutePath' : 'true', 'View' : 'TermsAgreementView'}");
        public static readonly ShellUri PrivacyView = new ShellUri("", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'PrivacyView'}");
        /// <summary>
        /// A bare '//' base, so Path begins '//?payload='. This base is used from here to the end
        /// of the class.
        /// </summary>
        public static readonly ShellUri RegistrationView = new ShellUri("//", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'RegistrationView'}");

        public static readonly ShellUri RFUUpdateConfirmView = new ShellUri("//", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'RFUUpdateConfirmView'}");
        public static readonly ShellUri RFUUpdateStartView = new ShellUri("//", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'RFUUpdateStartView'}");
        public static readonly ShellUri RFUUpdateProgressView = new ShellUri("//", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'RFUUpdateProgressView'}");
        public static readonly ShellUri ProfileView = new ShellUri("//", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'ProfileView'}");
        public static readonly ShellUri SoundProcessorInfoView = new ShellUri("//", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'SoundProcessorInfoView'}");

        public static readonly ShellUri GranularDataLogView = new ShellUri("//", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'GranularDataLogView'}");
        public static readonly ShellUri DailyTrackingView = new ShellUri("//", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'DailyTrackingView'}");
        public static readonly ShellUri TestAppView = new ShellUri("//", "{'HasAbsolutePath': 'false', 'View' : 'TestAppView'}");
        public static readonly ShellUri DataLogTestView = new ShellUri("//", "{'HasAbsolutePath': 'false', 'View' : 'DataLogTestView'}");
        public static readonly ShellUri SimulateSignalsView = new ShellUri("//", "{'HasAbsoluteRoutePath' : 'false', 'View' : 'SimulateSignalsView'}");
    }
}
