namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Sound processor content setting, which is used to determine the correct groups.
    /// </summary>
    public enum ContentSetting
    {
        Default,

        Thor,

        Averell,

        Joe,

        Mobile,

        Auto
    }
}
