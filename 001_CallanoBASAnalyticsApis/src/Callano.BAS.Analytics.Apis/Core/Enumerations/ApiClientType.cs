namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Clients of the analytics API.</summary>
    public enum ApiClientType
    {
        SmartApp
    }
}
