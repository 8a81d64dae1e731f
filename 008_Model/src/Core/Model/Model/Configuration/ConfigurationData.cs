/*
 * Holds the app's configuration as a struct that is read from and written to JSON. Most optional
 * settings are nullable, so a field missing from the JSON stays null and ConfigurationManager can
 * fill it from defaults. Being a value type, it is copied on each assignment.
 */
using System.Collections.Generic;

namespace Model.Configuration
{
    public struct ConfigurationData
    {
        public string ExternAppUrl { get; set; }
        public string EndpointDiscoveryServiceUrl { get; set; }
        public Dictionary<string, string> SubscriptionKeys { get; set; }
        public long AdlSendInterval { get; set; }
        public bool? IsTestViewEnabled { get; set; }
        public bool PersistentConfiguration { get; set; }
        public bool? LogToConsole { get; set; }
        public bool? LogToFile { get; set; }

        public string LogLevel { get; set; }
        public string GnOsCloudEnvironment { get; set; }
        public double? NudgingSpeedFactor { get; set; }
        public double? NPSSpeedFactor { get; set; }
        public bool? NPSEnabled { get; set; }
        public bool? DebugMode { get; set; }
        public string ClientLicense { get; set; }

        /// <summary>
        /// Renders every public property as JSON inside a bracketed label; this is the text the
        /// manager's trace logging prints.
        /// </summary>
        public override string ToString() {
            return $"[ConfigurationData: {Newtonsoft.Json.JsonConvert.SerializeObject(this)}]";
        }
    }
}
