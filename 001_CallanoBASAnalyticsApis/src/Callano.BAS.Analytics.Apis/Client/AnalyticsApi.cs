/*
 * Sends JSON analytics payloads by POST to the analytics service, whose base URL comes from an
 * environment variable that is read again on every call. Both public methods pass their relative
 * URI to one private sender. The sender builds the absolute URI, adds the subscription key header
 * and any extra headers, and sends through one HttpClient shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Callano.Bas.Analytics.Apis.Core.Interfaces;

namespace Callano.Bas.Analytics.Apis.Client
{
    /// <summary>
    /// Posts the analytics payloads to the analytics service.
    /// The service's base URL is read from the setting (environment variable) CALLANO_ANALYTICS_API_URL.
    /// </summary>
    public class AnalyticsApi : IAnalyticsApi
    {
        public const string BaseUrlSetting = "CALLANO_ANALYTICS_API_URL";
        public const string SubscriptionKeyHeader = "Ocp-Apim-Subscription-Key";

        /// <summary>
        /// Shared by every call and every instance, so connections are reused instead of opened for
        /// each request.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        public Task<HttpResponseMessage> CreateSession(string json, string subscriptionKey, bool useProductionEnvironment, IDictionary<string, string> headers)
        {
            return PostAsync(Constants.ANALYTICS_API_SESSION_URI, json, subscriptionKey, headers);
        }

        public Task<HttpResponseMessage> CreatePrivacySettings(string json, string subscriptionKey, bool useProductionEnvironment, IDictionary<string, string> headers)
        {
            return PostAsync(Constants.ANALYTICS_PRIVACY_API_SESSION_URI, json, subscriptionKey, headers);
        }

        private static async Task<HttpResponseMessage> PostAsync(string relativeUri, string json, string subscriptionKey, IDictionary<string, string> headers)
        {
            var baseUrl = Environment.GetEnvironmentVariable(BaseUrlSetting);
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                // PostAsync is async, so this exception comes back as a faulted task rather than
                // being thrown from CreateSession or CreatePrivacySettings.
                throw new InvalidOperationException($"No analytics API base URL: set {BaseUrlSetting}.");
            }

            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), relativeUri))
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            request.Headers.Add(SubscriptionKeyHeader, subscriptionKey);
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }

            return await httpClient.SendAsync(request);
        }
    }
}
