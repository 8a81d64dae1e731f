/*
 * Holds one product specification. The constructor stores the enum's name as Type, the description
 * from the ToDisplayDescription extension, and the caller's value, and ValidatableObject enforces
 * the rules.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Callano.Bas.Analytics.Apis.Common.Extensions;
using Callano.Bas.Analytics.Apis.Common.Validation;
using Callano.Bas.Analytics.Apis.Core.Enumerations;

namespace Callano.Bas.Analytics.Apis.DTOs.General
{
    /// <inheritdoc />
    /// <exception cref="ValidationException"></exception>
    [Serializable]
    public class ProductSpecification : ValidatableObject
    {
        public ProductSpecification(ProductSpecificationType type, string value)
        {
            // The regular expression below rejects any Type that contains "Unknown" anywhere,
            // because its negative lookahead is tested before each character. So
            // ProductSpecificationType.Unknown becomes "Unknown" and fails validation.
            Type = type.ToString();
            Description = type.ToDisplayDescription();
            Value = value;
        }

        #region Constructor for Json Deserializer

        [ExcludeFromCodeCoverage]
        ProductSpecification() { }

        #endregion

        [Required(ErrorMessage = "Specification name is required.")]
        [RegularExpression("^((?!Unknown).)*$", ErrorMessage = "Please select specification type, " +
            "Unknown type is not allowed.")]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "Invalid Type, maximum string length 50 and minimum 1.")]
        public string Type { get; }

        [Required(ErrorMessage = "Specification value is required.")]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "Invalid Value, maximum string length 50 and minimum 1.")]
        public string Value { get; }
        
        /// <summary>
        /// Description is not Required, so null passes; only non-null text is capped at 100
        /// characters.
        /// </summary>
        [StringLength(100, ErrorMessage = "Invalid Description, maximum string length 100.")]
        public string Description { get; }
    }
}
