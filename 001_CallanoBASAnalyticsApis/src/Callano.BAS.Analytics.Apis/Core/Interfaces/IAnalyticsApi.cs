using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Callano.Bas.Analytics.Apis.Core.Interfaces
{
    /// <summary>
    /// The HTTP REST API of the analytics service.
    /// </summary>
    public interface IAnalyticsApi
    {
        /// <summary>Posts a statistics session (JSON) to the sessions endpoint.</summary>
        Task<HttpResponseMessage> CreateSession(string json, string subscriptionKey, bool useProductionEnvironment, IDictionary<string, string> headers);

        /// <summary>Posts privacy settings (JSON) to the privacy endpoint.</summary>
        Task<HttpResponseMessage> CreatePrivacySettings(string json, string subscriptionKey, bool useProductionEnvironment, IDictionary<string, string> headers);
    }
}
