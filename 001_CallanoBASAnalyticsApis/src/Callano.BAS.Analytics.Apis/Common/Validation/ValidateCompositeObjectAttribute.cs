/*
 * Extends DataAnnotations validation into nested objects. The property's object, or each non-null
 * element of its collection, is validated against its own attributes, and all failures are folded
 * into one result for the property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Callano.Bas.Analytics.Apis.Common.Validation
{
    /// <summary>
    /// Validates the attributes of a nested object, or of each element when the property is a collection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ValidateCompositeObjectAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null)
            {
                return ValidationResult.Success;
            }

            // Strings are enumerable but are taken as one value, so their characters are never
            // validated one by one.
            var items = value is IEnumerable collection && !(value is string) ? collection.Cast<object>() : new[] { value };
            var results = new List<ValidationResult>();
            foreach (var item in items.Where(x => x != null))
            {
                Validator.TryValidateObject(item, new ValidationContext(item), results, true);
            }

            if (results.Count == 0)
            {
                return ValidationResult.Success;
            }

            // Messages are joined with newlines; for example, two failing elements give two lines
            // under the property's name.
            return new ValidationResult(string.Join(Environment.NewLine, results.Select(x => x.ErrorMessage)),
                new[] { validationContext.MemberName });
        }
    }
}
