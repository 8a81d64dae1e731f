namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Stages of the fitting lifecycle a session belongs to.</summary>
    public enum FittingLifecycleType
    {
        Unknown
    }
}
