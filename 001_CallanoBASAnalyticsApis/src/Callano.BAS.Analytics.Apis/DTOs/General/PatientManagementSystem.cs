/*
 * Describes one patient management system linked to the application, with its type stored as the
 * enum member's name and an optional version; name and type are marked required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Callano.Bas.Analytics.Apis.Common.Validation;
using Callano.Bas.Analytics.Apis.Core.Enumerations;

namespace Callano.Bas.Analytics.Apis.DTOs.General
{
    [Serializable]
    public class PatientManagementSystem : ValidatableObject
    {
        public PatientManagementSystem(string name, ApplicationType type, string version)
        {
            Name = name;
            // An enum's ToString never returns null, so Type is always set when this constructor
            // is used.
            Type = type.ToString();
            Version = version;
        }

        [ExcludeFromCodeCoverage]
        private PatientManagementSystem()
        {
        }

        [Required(ErrorMessage = "Patient management system name is required.")]
        public string Name { get; }

        [Required(ErrorMessage = "Patient management system type is required.")]
        public string Type { get; }

        public string Version { get; }
    }
}
