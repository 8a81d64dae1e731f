using System;
using System.ComponentModel.DataAnnotations;
using Callano.Bas.Analytics.Apis.Common.Services;
using Callano.Bas.Analytics.Apis.Common.Validation;
using System.Diagnostics.CodeAnalysis;

namespace Callano.Bas.Analytics.Apis.DTOs.General
{
    /// <inheritdoc />
    /// <exception cref="ValidationException"></exception>
    [Serializable]
    public class Recipient : ValidatableObject
    {
        /// <inheritdoc />
        public Recipient(string identifier, short? yearOfBirth, Enum gender, bool isBilateral, bool? hasBimodalSetup,
            RecipientConfiguration recipientConfiguration)
        {
            // Null and empty both map to null, so an empty string never reaches the service and
            // Identifier stays null.
            Identifier = string.IsNullOrEmpty(identifier) ? null : ObfuscateServiceSha256.Obfuscate(identifier);
            YearOfBirth = yearOfBirth;
            // Gender keeps the Enum instance itself, whereas RecipientConfiguration converts its
            // enums to strings.
            Gender = gender;
            IsBilateral = isBilateral;
            HasBimodalSetup = hasBimodalSetup;
            RecipientConfiguration = recipientConfiguration;
        }

        #region Constructor for Json Deserializer

        [ExcludeFromCodeCoverage]
        Recipient() { }

        #endregion

        public string Identifier { get; }

        public short? YearOfBirth { get; }

        public Enum Gender { get; }

        public bool IsBilateral { get; }

        public bool? HasBimodalSetup { get; private set; }

        public RecipientConfiguration RecipientConfiguration { get; }
    }
}
