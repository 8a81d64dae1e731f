/*
 * Forwards the on/off flag to AppCenter Analytics without awaiting it, so Enabled returns at once.
 */
using SmartApp.Analytics.Interfaces;

namespace SmartApp.Analytics.Services
{
    public class AppCenterAnalyticsService : IAppCenterAnalyticsService
    {
        public void Enabled(bool enabled)
        {
            Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(enabled);
        }
    }
}
