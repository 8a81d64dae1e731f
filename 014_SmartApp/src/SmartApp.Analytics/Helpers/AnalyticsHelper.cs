using MvvmCross;
using SmartApp.Core.Services.Settings;

namespace SmartApp.Analytics.Helpers
{
    /// <summary>
    /// Whether usage and diagnostics may be sent: only when the user has chosen to send them (the analytics screen).
    /// </summary>
    public static class AnalyticsHelper
    {
        public static bool ShouldGoogleAnalyticsIsEnabledEnabled() => UserHasSelectedSendAnalytics();

        public static bool ShouldAppCenterAnalyticsAndExceptionTrackingBeEnabled() => UserHasSelectedSendAnalytics();

        private static bool UserHasSelectedSendAnalytics() =>
            Mvx.IoCProvider.TryResolve<ISettingsService>(out var settingsService) && settingsService.UserHasSelectedSendAnalytics;
    }
}
