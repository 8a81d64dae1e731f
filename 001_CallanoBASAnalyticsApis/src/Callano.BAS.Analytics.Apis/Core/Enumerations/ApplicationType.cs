namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Types of patient management system.</summary>
    public enum ApplicationType
    {
        Unknown
    }
}
