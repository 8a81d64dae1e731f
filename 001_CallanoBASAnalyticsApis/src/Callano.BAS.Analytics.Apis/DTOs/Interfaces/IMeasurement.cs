namespace Callano.Bas.Analytics.Apis.DTOs.Interfaces
{
    /// <summary>
    /// Non-generic base of the IMeasurement interfaces.
    /// </summary>
    public interface IMeasurement
    {
    }
}
