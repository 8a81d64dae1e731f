using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Callano.Bas.Analytics.Apis.Common.Services;
using Callano.Bas.Analytics.Apis.Common.Validation;
using Callano.Bas.Analytics.Apis.Core.Enumerations;
using Callano.Bas.Analytics.Apis.Core.Interfaces;
using Callano.Bas.Analytics.Apis.DTOs.General;
using Callano.Bas.Analytics.Apis.DTOs.SmartApp;
using Callano.Bas.Analytics.Apis.Helpers;

namespace Callano.Bas.Analytics.Apis.DTOs
{
    [Serializable]
    public class SmartAppStatistics : ValidatableObject
    {

        /// <summary>
        /// .ctor defines a Callano Analytics instance.
        /// </summary>
        /// <param name="identifier">Data collection contains personal information, so the provided identifier must be obfuscated.</param>
        public SmartAppStatistics(
            string identifier,
            FittingLifecycleType fittingLifecycleType,
            ApplicationInformation applicationInformation,
            List<ApplicationConfiguration> applicationConfigurations,
            List<Product> products,
            Recipient recipient,
            SoundProcessor soundProcessor,
            List<IDataLogging> dataLogging,
            Platform platform,
            UserInformation userInformation)
            : this()
        {
            Identifier = ObfuscateServiceSha256.Obfuscate(identifier);
            FittingLifecycleType = fittingLifecycleType.ToString();
            ApplicationInformation = applicationInformation;

            ApplicationConfigurations = applicationConfigurations.AsReadOnly();
            Products = products;
            Recipient = recipient;
            SoundProcessor = soundProcessor;
            DataLogging = dataLogging;
            Platform = platform;
            UserInformation = userInformation;
        }

        /// <summary>
        /// Sets the API client type, API version and session type.
        /// </summary>
        public SmartAppStatistics()
        {
            ApiType = ApiClientType.SmartApp.ToString();
            ApiVersion = ApplicationVersionInfo.AssemblyVersion.ToString();
            SessionType = Core.Enumerations.SessionType.Fitting.ToString();
        }

        /// <summary>
        /// Analytics Service API Client Type.
        /// </summary>
        [Required]
        public string ApiType { get; }

        /// <summary>
        /// Analytics Service API Version
        /// </summary>
        [Required]
        public string ApiVersion { get; }

        /// <summary>
        /// Analytics Identifier
        /// </summary>
        [Required]
        public string Identifier { get; }

        /// <summary>Firmware version of the SmartApp.</summary>
        [Required]
        [ValidateCompositeObject]
        public ApplicationInformation ApplicationInformation { get; }

        /// <summary>Collection of general application setting configurations.</summary>
        public IEnumerable<ApplicationConfiguration> ApplicationConfigurations { get; }

        /// <summary>Products associated with the mobile application and desktop e2 fitting system.</summary>
        [Required]
        [ValidateCompositeObject]
        public IEnumerable<Product> Products { get; }

        /// <summary>SoundProcessor event.</summary>
        [Required]
        [ValidateCompositeObject]
        public SoundProcessor SoundProcessor { get; }

        /// <summary>General recipient event.</summary>
        [Required]
        public Recipient Recipient { get; }

        /// <summary>Platform event.</summary>
        [Required]
        [ValidateCompositeObject]
        public Platform Platform { get; private set; }

        /// <summary>Data logging information.</summary>
        public IEnumerable<IDataLogging> DataLogging { get; }

        /// <summary>Session Type</summary>
        [Required]
        public string SessionType { get; }

        /// <summary>FittingLifecycleType</summary>
        [Required]
        public string FittingLifecycleType { get; }

        /// <summary>
        /// User Information
        /// </summary>
        [Required]
        public UserInformation UserInformation { get; }
    }
}
