using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Callano.Bas.Analytics.Apis.Common.Services;
using Callano.Bas.Analytics.Apis.Common.Validation;
using Callano.Bas.Analytics.Apis.DTOs.General;
using Callano.Bas.Analytics.Apis.Helpers;

namespace Callano.Bas.Analytics.Apis.DTOs
{
    [Serializable]
    public class PrivacySettings : ValidatableObject
    {
        [ExcludeFromCodeCoverage]
        private PrivacySettings()
        {
        }

        public PrivacySettings(
            String identifier,
            Boolean dataCollectionEnabled,
            Boolean? notificationEnabled,
            ApplicationInformation applicationInformation,
            UserInformation userInformation)
            : this()
        {
            ApiVersion = ApplicationVersionInfo.AssemblyVersion.ToString();
            Identifier = ObfuscateServiceSha256.Obfuscate(identifier);
            DataCollection = dataCollectionEnabled;
            // Null is allowed because Notification carries no Required rule.
            Notification = notificationEnabled;
            // A null applicationInformation throws a NullReferenceException here.
            ApplicationInformation = new ApplicationInformation(
                applicationInformation.Name,
                applicationInformation.Version,
                applicationInformation.Language,
                applicationInformation.InstallationIdentifier);
            UserInformation = userInformation;
        }

        /// <summary>
        /// Analytics Service API Version
        /// </summary>
        [Required]
        public String ApiVersion { get; }

        /// <summary>
        /// Analytics Identifier
        /// </summary>
        [Required]
        public String Identifier { get; }

        /// <summary>
        /// Data Collection Enabled
        /// </summary>
        [Required]
        public Boolean DataCollection { get; }

        /// <summary>
        /// Notification Enabled
        /// </summary>
        public Boolean? Notification { get; }

        /// <summary>
        /// Application Information
        /// </summary>
        [Required]
        [ValidateCompositeObject]
        public ApplicationInformation ApplicationInformation { get; }

        /// <summary>
        /// User Information
        /// </summary>
        [Required]
        [ValidateCompositeObject]
        public UserInformation UserInformation { get; }
    }
}
