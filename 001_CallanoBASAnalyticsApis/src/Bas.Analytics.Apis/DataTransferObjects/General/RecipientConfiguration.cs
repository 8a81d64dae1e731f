/*
 * Stores side and coupling as the names of the enum values passed in, plus a demo-mode flag, with
 * Required checks on both strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Callano.Bas.Analytics.Apis.Common.Validation;

namespace Callano.Bas.Analytics.Apis.DTOs.General
{
    /// <inheritdoc />
    /// <exception cref="ValidationException"></exception>
    [Serializable]
    public class RecipientConfiguration : ValidatableObject
    {
        /// <inheritdoc />
        public RecipientConfiguration(Enum side, Enum coupling, bool inDemoMode)
        {
            // ToString is called on each enum directly, so a null side or coupling throws here
            // instead of reaching the Required check.
            Side = side.ToString();
            Coupling = coupling.ToString();
            InDemoMode = inDemoMode;
        }

        [Required(ErrorMessage = "Side is required.")]
        public string Side { get; }
        
        [Required(ErrorMessage = "Coupling is required.")]
        public string Coupling { get; }
        
        public bool InDemoMode { get; }
    }
}
