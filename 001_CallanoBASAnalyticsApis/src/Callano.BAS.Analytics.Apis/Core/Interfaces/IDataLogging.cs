namespace Callano.Bas.Analytics.Apis.Core.Interfaces
{
    /// <summary>
    /// Data logging information sent with the statistics.
    /// </summary>
    public interface IDataLogging
    {
    }
}
