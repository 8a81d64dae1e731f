using System.Linq;
using System.Threading.Tasks;
using Callano.Bas.Analytics.Apis.DTOs;

namespace Callano.Bas.Analytics.Apis.Interfaces
{
    public interface IAnalyticsService
    {
        /// <summary>
        /// Commit of analytics-statistics.
        /// </summary>
        /// <param name="statistics">
        /// This is raw statistics from device.        
        /// SmartApp e.g. Baha5 and Baha4.        
        /// </param>
        Task<bool> Commit(SmartAppStatistics statistics);
        string ErrorMessage { get; }
    }
}
