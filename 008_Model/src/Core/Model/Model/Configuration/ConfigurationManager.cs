/*
 * Keeps the current ConfigurationData and builds it by merging incoming data over a default
 * configuration. The constructor first tries the JSON saved under a fixed settings key and falls
 * back to the given defaults if none loads. Each merge can save the result, decodes the hex client
 * license into text, and raises ConfigurationChanged through the Configuration setter. Later calls
 * to Load(string) use the current configuration as their defaults.
 */
using System;
using System.Text;
using Common.Logging;
using CyveZo.App.Common.Extensions;


namespace Model.Configuration
{
    public class ConfigurationManager
    {
        private const string DataSettingsName = "Model.Configuration.ConfigurationManager.Data";

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<ConfigurationManager>();

        /// <summary>
        /// Null only while the constructor runs; every constructor path ends with a value, so the
        /// Configuration getter can read Value.
        /// </summary>
        private ConfigurationData? _configuration;

        public event EventHandler ConfigurationChanged;

        private bool ConfigurationHasData => _configuration != null;
        private bool ConfigurationHasClientLicenseData => ConfigurationHasData && _configuration.Value.ClientLicense != null;

        readonly Persistence.IPersistenceManager _persistenceManager;

        private void OnConfigurationChanged() { ConfigurationChanged.Raise(this); }

        /// <summary>
        /// A null persistence manager throws before anything is loaded. The fallback assignment
        /// writes the field directly, so that path raises no ConfigurationChanged.
        /// </summary>
        public ConfigurationManager(Persistence.IPersistenceManager persistenceManager, ConfigurationData defaultConfigurationData)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            LoadSavedConfiguration(defaultConfigurationData);

            if (!ConfigurationHasData)
            {
                Logger.Trace("Initialized with FALLBACK configuration");
                _configuration = defaultConfigurationData;
            }

            Logger.Trace("Initialized with configuration {0}", _configuration);
        }

        /// <summary>
        /// An absent or empty saved setting leaves the configuration unset. Invalid JSON is logged
        /// by Load, which returns without assigning, so in both cases the constructor falls back.
        /// </summary>
        void LoadSavedConfiguration(ConfigurationData defaultConfiguration)
        {
            string configurationData = _persistenceManager.GetUserSettingAsString(DataSettingsName);

            if (string.IsNullOrEmpty(configurationData))
            {
                return;
            }

            try
            {
                Load(configurationData, defaultConfiguration);
                Logger.Trace("Loaded saved configuration - {0}", new Common.Logging.LogArgumentDeferred(
                    () => Newtonsoft.Json.JsonConvert.SerializeObject(_configuration)));
            }
            catch (Exception)
            {
                Configuration = defaultConfiguration;
            }
        }

        /// <summary>
        /// The setter raises ConfigurationChanged on every assignment, even when the value has not
        /// changed.
        /// </summary>
        public ConfigurationData Configuration
        {
            get { return _configuration.Value; }
            set
            {
                _configuration = value;
                OnConfigurationChanged();
            }
        }

        /// <summary>
        /// Uses the current configuration as defaults, so fields left out of the new JSON keep
        /// their present values.
        /// </summary>
        public ConfigurationData Load(string data)
        {
            return Load(data, Configuration);
        }

        /// <summary>
        /// On bad JSON, or on any failure in the merge, this logs an error and returns an
        /// all-default struct with null strings and zero interval, leaving Configuration unchanged.
        /// </summary>
        public ConfigurationData Load(string data, ConfigurationData defaultConfiguration)
        {
            try
            {
                Logger.Trace("Loading configuration from data - {0}", data);
                var configurationData = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigurationData>(data);
                return Load(configurationData, defaultConfiguration);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Invalid data, no config change made");
            }

            return new ConfigurationData();
        }

        /// <summary>
        /// cfg is a struct copy, so filling it here never touches the caller's value. Nullable
        /// fields and strings take the default only when null. LogLevel, GnOsCloudEnvironment,
        /// DebugMode and PersistentConfiguration are taken from cfg as given.
        /// </summary>
        ConfigurationData Load(ConfigurationData cfg, ConfigurationData defaultConfiguration, bool forceClearClientLicense = false)
        {
            cfg.NudgingSpeedFactor = cfg.NudgingSpeedFactor ?? defaultConfiguration.NudgingSpeedFactor;
            cfg.NPSSpeedFactor = cfg.NPSSpeedFactor ?? defaultConfiguration.NPSSpeedFactor;
            cfg.NPSEnabled = cfg.NPSEnabled ?? defaultConfiguration.NPSEnabled;
            cfg.IsTestViewEnabled = cfg.IsTestViewEnabled ?? defaultConfiguration.IsTestViewEnabled;
            cfg.ExternAppUrl = cfg.ExternAppUrl ?? defaultConfiguration.ExternAppUrl;
            cfg.EndpointDiscoveryServiceUrl = cfg.EndpointDiscoveryServiceUrl ?? defaultConfiguration.EndpointDiscoveryServiceUrl;
            cfg.SubscriptionKeys = cfg.SubscriptionKeys ?? defaultConfiguration.SubscriptionKeys;
            cfg.LogToConsole = cfg.LogToConsole ?? defaultConfiguration.LogToConsole;
            cfg.LogToFile = cfg.LogToFile ?? defaultConfiguration.LogToFile;

            // When forced, the license stays null instead of being refilled from the defaults.
            if (!forceClearClientLicense)
            {
                cfg.ClientLicense = cfg.ClientLicense ?? defaultConfiguration.ClientLicense;
            }

            // A zero or negative interval is replaced; a JSON without the field deserializes to 0
            // and so takes the default's interval.
            if (cfg.AdlSendInterval < 1)
            {
                cfg.AdlSendInterval = defaultConfiguration.AdlSendInterval;
            }

            // Saving happens before the license is decoded, so the stored JSON keeps the hex form
            // that the next load decodes again. The saved copy also contains the filled-in
            // defaults.
            if (cfg.PersistentConfiguration)
            {
                _persistenceManager.SetUserSetting(DataSettingsName, Newtonsoft.Json.JsonConvert.SerializeObject(cfg));
            }

            if (cfg.ClientLicense != null)
            {
                // Hex pairs become bytes, which are read as text in the default encoding; e.g.
                // "4142" gives 0x41 0x42, which reads as "AB". An odd length throws
                // ArgumentException, and a non-hex pair throws FormatException.
                cfg.ClientLicense = ConvertFromSafeToTransferHexString(cfg.ClientLicense);

                Logger.Trace("ClientLicense converted");
            }

            Configuration = cfg;
            return cfg;
        }

        /// <summary>
        /// Does nothing when there is no license. Otherwise it reloads a copy with the license
        /// nulled, using the current configuration as defaults, so other fields stay. The forced
        /// flag keeps the default from restoring the license; the result is saved if
        /// PersistentConfiguration is set, and ConfigurationChanged is raised.
        /// </summary>
        public void ClearClientLicense()
        {
            if (!ConfigurationHasClientLicenseData)
            {
                return;
            }

            var mutableConfigurationData = CreateMutableCopy(_configuration.Value);
            mutableConfigurationData.ClientLicense = null;
            Load(mutableConfigurationData, Configuration, true);
        }

        /// <summary>
        /// A JSON round trip gives a copy whose SubscriptionKeys is a new dictionary rather than
        /// the shared instance.
        /// </summary>
        private ConfigurationData CreateMutableCopy(ConfigurationData configurationData)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigurationData>(Newtonsoft.Json.JsonConvert.SerializeObject(configurationData));
        }

        private string ConvertFromSafeToTransferHexString(string text)
        {
            return System.Text.Encoding.Default.GetString(ConvertHexStringToByteArray(text));
        }

        /// <summary>
        /// Converts two hex digits per byte, in either letter case; e.g. "0aFF" gives [0x0A, 0xFF],
        /// and an empty string gives an empty array.
        /// </summary>
        private static byte[] ConvertHexStringToByteArray(string hexString)
        {
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The binary key cannot have an odd number of digits: {0}", hexString));
            }

            byte[] data = new byte[hexString.Length / 2];
            for (int index = 0; index < data.Length; index++)
            {
                string byteValue = hexString.Substring(index * 2, 2);
                data[index] = byte.Parse(byteValue, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }

            return data;
        }
    }
}
