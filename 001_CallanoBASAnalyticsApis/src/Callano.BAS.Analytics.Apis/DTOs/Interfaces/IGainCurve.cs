namespace Callano.Bas.Analytics.Apis.DTOs.Interfaces
{
    /// <summary>
    /// Non-generic base of the IGainCurve interfaces.
    /// </summary>
    public interface IGainCurve
    {
    }
}
