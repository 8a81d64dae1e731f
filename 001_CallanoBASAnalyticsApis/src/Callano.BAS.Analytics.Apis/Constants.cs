/*
 * Holds the relative paths for the session and privacy endpoints, and picks the secure base
 * address of the analytics service for production or QA.
 */
using System;

namespace Callano.Bas.Analytics.Apis
{
    public static class Constants
    {
        public const string LOCAL_API_DEBUG = "http://localhost:163228/api/";

        public const string ANALYTICS_API_SESSION_URI = "sessions";
        public const string ANALYTICS_PRIVACY_API_SESSION_URI = "privacy";

        /// <summary>
        /// A true flag returns the production host and any other value returns the QA host.
        /// </summary>
        public static String GetAnalyticsApiSecureBaseUrl(bool productionEnvironment)
        {
            if (productionEnvironment)
            {
                return "https://mobile-stats-prod.example/analytics-mobile/api/";
            }

            return "https://mobile-stats-qa.example/analytics-mobile/api/";
        }
    }
}
