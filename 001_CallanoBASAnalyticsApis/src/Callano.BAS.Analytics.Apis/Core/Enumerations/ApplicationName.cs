namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Applications that send analytics.</summary>
    public enum ApplicationName
    {
        SmartApp
    }
}
