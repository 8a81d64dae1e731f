/*
 * Creates the configuration manager for code that asks this factory for an instance.
 * CreateInstance awaits the persistence manager from Singleton and passes it, with the stored
 * default configuration data, to a new ConfigurationManager. Dependencies lists
 * IPersistenceManager as its only entry, and InitializationMode reports Lazy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Persistence;

namespace Model.Configuration
{
    public class ConfigurationManagerFactory : IManagerFactory, ICreator<object>
    {
        readonly ConfigurationData _defaultConfigurationData;

        /// <summary>
        /// Wraps its three arguments in ConfigurationData with fixed values: AdlSendInterval 1440,
        /// both speed factors 1.0, and NPS and the test view turned off.
        /// </summary>
        [Obsolete("Please use ConfigurationManagerFactory(ConfigurationData)")]
        public ConfigurationManagerFactory(string endpointDiscoveryServiceUrl, string cloudEnvironment, Dictionary<string, string> subscriptionKeys)
            : this(new ConfigurationData()
            {
                EndpointDiscoveryServiceUrl = endpointDiscoveryServiceUrl,
                GnOsCloudEnvironment = cloudEnvironment,
                SubscriptionKeys = subscriptionKeys,
                AdlSendInterval = 1440,
                NudgingSpeedFactor = 1.0,
                NPSSpeedFactor = 1.0,
                NPSEnabled = false,
                IsTestViewEnabled = false
            })
        {
        }


        public ConfigurationManagerFactory(ConfigurationData defaultConfigurationData)
        {
            _defaultConfigurationData = defaultConfigurationData;
        }

        /// <summary>
        /// Each call builds a new ConfigurationManager sharing the same default configuration data
        /// object.
        /// </summary>
        async Task<object> ICreator<object>.CreateInstance()
        {
            return new ConfigurationManager(await Singleton.Get<IPersistenceManager>(), _defaultConfigurationData);
        }

        public List<Type> Dependencies
        {
            get { return new List<Type>()
                { typeof(IPersistenceManager) }; }
        }

        public ManagerInitializationMode InitializationMode
        {
            get { return ManagerInitializationMode.Lazy; }
        }
    }
}
