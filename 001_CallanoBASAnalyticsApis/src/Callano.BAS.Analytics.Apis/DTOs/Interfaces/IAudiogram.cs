namespace Callano.Bas.Analytics.Apis.DTOs.Interfaces
{
    /// <summary>
    /// Non-generic base of the IAudiogram interfaces.
    /// </summary>
    public interface IAudiogram
    {
    }
}
