namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Kinds of analytics session.</summary>
    public enum SessionType
    {
        Fitting
    }
}
