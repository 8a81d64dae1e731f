using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Callano.Bas.Analytics.Apis.Common.Services;
using Callano.Bas.Analytics.Apis.Common.Validation;
using Callano.Bas.Analytics.Apis.Core.Enumerations;

namespace Callano.Bas.Analytics.Apis.DTOs.General
{
    [Serializable]
    public class ApplicationInformation : ValidatableObject
    {
        /// <summary>
        /// Takes values that are already strings and leaves PatientManagementSystems null.
        /// </summary>
        public ApplicationInformation(string name, string version, string language, string installationIdentifier)
        {
            Name = name;
            Version = version;
            Language = language;
            PatientManagementSystems = null;
            InstallationIdentifier = !string.IsNullOrEmpty(installationIdentifier)
                ? ObfuscateServiceSha256.Obfuscate(installationIdentifier)
                : null;
        }

        public ApplicationInformation(
            ApplicationName name,
            string version,
            CultureInfo language,
            List<PatientManagementSystem> patientManagementSystems,
            string installationIdentifier)
        {
            // ToString on the enum gives the member's name, so a member X is stored as "X".
            Name = name.ToString();
            Version = version;
            // CultureInfo.Name gives a tag such as "en" or "en-US"; a null culture throws a
            // NullReferenceException here.
            Language = language.Name;
            // The list is stored by reference, so later changes the caller makes to it show
            // through the property.
            PatientManagementSystems = patientManagementSystems;
            InstallationIdentifier = !string.IsNullOrEmpty(installationIdentifier)
                ? ObfuscateServiceSha256.Obfuscate(installationIdentifier)
                : null;
        }

        /// <summary>
        /// Leaves every property null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private ApplicationInformation()
        {
        }

        /// <summary>
        /// Name of the smart app name.
        /// </summary>
        [Required(ErrorMessage = "Application name is required.")]
        public string Name { get; }

        /// <summary>
        /// Version of the smart app.
        /// </summary>
        [Required(ErrorMessage = "Application version is required.")]
        public string Version { get; }

        /// <summary>
        /// Language of the smart app i.e., "en".
        /// </summary>
        [Required(ErrorMessage = "Application language is required.")]
        public string Language { get; }

        /// <summary>
        /// List of patient management systems.
        /// </summary>
        public IEnumerable<PatientManagementSystem> PatientManagementSystems { get; }

        /// <summary>
        /// Installation Identifier.
        /// </summary>
        public string InstallationIdentifier { get; }
    }
}
