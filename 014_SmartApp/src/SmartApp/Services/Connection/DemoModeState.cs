namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Specifies if demo mode is enabled.
    /// </summary>
    public enum DemoModeState
    {
        On,
        Off
    }
}
