/*
 * Holds one application setting as a name and value pair, with data-annotation rules requiring
 * both strings to be 1 to 100 characters long. The public constructor stores its arguments without
 * checking them, so a bad pair is only caught when those rules are evaluated.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Callano.Bas.Analytics.Apis.Common.Validation;

namespace Callano.Bas.Analytics.Apis.DTOs.General
{
    [Serializable]
    public class ApplicationConfiguration : ValidatableObject
    {
        /// <summary>
        /// The parameterless constructor leaves Name and Value null, which the Required rules
        /// reject.
        /// </summary>
        private ApplicationConfiguration()
        {
        }

        public ApplicationConfiguration(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>Gets the name of the configuration.</summary>
        [Required(ErrorMessage = "Configuration name is required.")]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "Name invalid, maximum string length 100 and minimum 1.")]
        public string Name { get; }

        /// <summary>Gets the value of the configuration.</summary>
        [Required(ErrorMessage = "Configuration value is required.")]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "Value invalid, maximum string length 100 and minimum 1.")]
        public string Value { get; }
    }
}
