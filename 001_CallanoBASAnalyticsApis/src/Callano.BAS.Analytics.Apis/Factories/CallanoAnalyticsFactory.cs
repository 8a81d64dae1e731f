using System;
using Callano.Bas.Analytics.Apis.Client;
using Callano.Bas.Analytics.Apis.Interfaces;
using Callano.Bas.Analytics.Apis.Services;

namespace Callano.Bas.Analytics.Apis.Factories
{
    /// <summary>
    /// Both factory methods reject a null or empty key up front, so a missing key surfaces here
    /// rather than as a failed HTTP call.
    /// </summary>
    public static class CallanoAnalyticsFactory
    {
        /// <summary>
        /// Method to create an instance of the analytics service, which can be used to commit analytics statistics.  The analytics service
        /// exposes the ability to commit Statistics, returning a success status and (failure) message accordingly.
        /// </summary>
        /// <param name="subscriptionKey">A Callano provided subscription key.</param>
        /// <param name="useProductionEnvironment">Specifies whether or not the API should use production or QA environments.</param>
        /// <returns>Analytics Service instance.</returns>
        public static IAnalyticsService CreateAnalyticsService(string subscriptionKey, bool useProductionEnvironment = false)
        {
            // Only null and "" are rejected; a whitespace-only key passes this check.
            if (string.IsNullOrEmpty(subscriptionKey))
            {
                throw new ArgumentException("No subscription key provided, cannot generate the callano Analytics service.", nameof(subscriptionKey));
            }

            var statisticsService = new StatisticsService(subscriptionKey, useProductionEnvironment);
            return new AnalyticsService(statisticsService);
        }

        /// <summary>
        /// Analytics Service Factory Method for generating an analytics privacy service instance.  Analytics privacy service provides
        /// the ability to commit privacy settings to the analytics service via a HTTP Rest API request.
        /// </summary>
        /// <param name="subscriptionKey">A Callano provided subscription key.</param>
        /// <param name="useProductionEnvironment">Specifies whether or not the API should use production or QA environments.</param>
        /// <returns>Analytics Privacy Service instance.</returns>
        public static IAnalyticsPrivacyService CreatePrivacyService(string subscriptionKey, bool useProductionEnvironment = false)
        {
            if (string.IsNullOrEmpty(subscriptionKey))
            {
                throw new ArgumentException("No subscription key provided, cannot generate the callano Analytics service.", nameof(subscriptionKey));
            }

            // The key is still required here, although PrivacyService replaces it with its own QA
            // key whenever useProductionEnvironment is false.
            var privacyService = new PrivacyService(subscriptionKey, useProductionEnvironment);
            return new AnalyticsPrivacyService(privacyService);
        }
    }
}
