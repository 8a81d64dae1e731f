using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Callano.Bas.Analytics.Apis.Common.Validation
{
    /// <summary>
    /// Base of the analytics DTOs: validates the object against its DataAnnotations attributes.
    /// </summary>
    [Serializable]
    public abstract class ValidatableObject
    {
        /// <summary>True when every attribute of every property is satisfied.</summary>
        [JsonIgnore]
        public bool IsValid => Validate().Count == 0;

        /// <summary>The failed validations, one per broken rule.</summary>
        [JsonIgnore]
        public IEnumerable<ValidationResult> ValidationResults => Validate();

        List<ValidationResult> Validate()
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(this, new ValidationContext(this), results, true);
            return results;
        }
    }
}
