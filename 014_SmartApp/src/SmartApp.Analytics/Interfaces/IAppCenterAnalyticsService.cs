namespace SmartApp.Analytics.Interfaces
{
    /// <summary>
    /// Switches the usage events sent to AppCenter Analytics on or off.
    /// </summary>
    public interface IAppCenterAnalyticsService
    {
        void Enabled(bool enabled);
    }
}
