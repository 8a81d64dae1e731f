/*
 * Sends log messages to the analytics service as new sessions through an IAnalyticsApi. The
 * constructors fix the API client, subscription key and environment flag, and every AddLogAsync
 * call reuses them. Outside production the caller's key is ignored and the QA key is used instead.
 * Exception reporting is not offered.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Callano.Bas.Analytics.Apis.Client;
using Callano.Bas.Analytics.Apis.Core.Interfaces;
using Callano.Bas.Analytics.Apis.Interfaces;

namespace Callano.Bas.Analytics.Apis.Services
{
    public class StatisticsService : IApiService
    {
        private readonly IAnalyticsApi analyticsApi;
        private readonly string subscriptionKey;
        private readonly bool useProductionEnvironment;



        /// <summary>
        /// Convenience constructor that creates a default AnalyticsApi client.
        /// </summary>
        public StatisticsService(string subscriptionKey, bool useProductionEnvironment)
            : this(new AnalyticsApi(), subscriptionKey, useProductionEnvironment)
        { }

        public StatisticsService(IAnalyticsApi analyticsApi, string subscriptionKey, bool useProductionEnvironment)
        {
            this.analyticsApi = analyticsApi;
            // When useProductionEnvironment is false the subscriptionKey argument is discarded, so
            // new StatisticsService(api, "k", false) sends SubscriptionKeyQA.
            this.subscriptionKey = useProductionEnvironment ? subscriptionKey : SubscriptionKeyQA;
            this.useProductionEnvironment = useProductionEnvironment;
        }


        [ExcludeFromCodeCoverage]
        private StatisticsService()
        {
        }

        private static string SubscriptionKeyQA
        {
            get
            {
                try{
                    // *** Do Not Share Subscription Key ***
                    return "<QA_SUBSCRIPTION_KEY>";
                }
                catch{
                    return null;
                }
            }
        }

        public async Task<HttpResponseMessage> AddLogAsync(string message)
        {
            // Passes the message with the stored key and flag and a null final argument, and
            // returns the HTTP response unchecked for the caller to inspect.
            return await analyticsApi.CreateSession(message, subscriptionKey, useProductionEnvironment, null);
        }

        public void AddException(Exception exception, string message)
        {
            // Always throws, so callers must not route exceptions through this service.
            throw new NotSupportedException();
        }
    }
}
