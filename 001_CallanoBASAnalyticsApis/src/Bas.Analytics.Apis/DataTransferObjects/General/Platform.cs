/*
 * Holds device platform details for analytics payloads. The public constructor copies the caller's
 * operating system, version, language, locale and device fields, and sets the hardware value
 * itself. Each string carries StringLength rules, and most carry Required rules too, which are
 * enforced through the ValidatableObject base. A private parameterless constructor sits in a
 * region set aside for the JSON deserializer.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Callano.Bas.Analytics.Apis.Common.Validation;

namespace Callano.Bas.Analytics.Apis.DTOs.General
{
    /// <inheritdoc />
    /// <exception cref="ValidationException"></exception>
    [Serializable]
    public class Platform : ValidatableObject
    {
        /// <inheritdoc />
        public Platform(string operatingSystem, string version, string language, string locale,
            string deviceModel, string deviceManufacturer)
        {
            OS = operatingSystem;
            Version = version;
            Language = language;
            Locale = locale;
            // Hardware is not a constructor parameter, so every instance built here reports
            // "Phone", which meets the 1 to 30 character rule below.
            Hardware = "Phone";
            DeviceModel = deviceModel;
            DeviceManufacturer = deviceManufacturer;
        }

        #region Constructor for Json Deserializer

        Platform() { }

        #endregion

        [Required(ErrorMessage = "OS is required.")]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "OS invalid, " +
            "maximum string length 50 and minimum 1.")]
        public string OS { get; }

        [Required(ErrorMessage = "Version is required.")]
        [StringLength(30, MinimumLength = 1, ErrorMessage = "Version invalid, " +
            "maximum string length 30 and minimum 1.")]
        public string Version { get; }

        [Required(ErrorMessage = "Language is required.")]
        [StringLength(50, MinimumLength = 2, ErrorMessage = "Language invalid, " +
            "maximum string length 50 and minimum 2.")]
        public string Language { get; }

        /// <summary>
        /// The 2 to 5 limit admits "en" (2 characters) or "en-US" (5 characters) but rejects
        /// "en-GB-x" at 7 characters.
        /// </summary>
        [Required(ErrorMessage = "Locale is required.")]
        [StringLength(5, MinimumLength = 2, ErrorMessage = "Locale invalid, " +
            "maximum string length 5 and minimum 2.")]
        public string Locale { get; }

        [Required(ErrorMessage = "Hardware is required.")]
        [StringLength(30, MinimumLength = 1, ErrorMessage = "Hardware invalid, " +
            "maximum string length 30 and minimum 1.")]
        public string Hardware { get; }

        /// <summary>
        /// Neither device field is Required, and StringLength accepts null, so a null model or
        /// manufacturer passes; only a non-null value is held to its length range.
        /// </summary>
        [StringLength(20, MinimumLength = 2, ErrorMessage = "Device model invalid, " +
           "maximum string length 20 and minimum 2.")]
        public string DeviceModel { get; }

        [StringLength(30, MinimumLength = 2, ErrorMessage = "Device manufacturer invalid, " +
            "maximum string length 30 and minimum 2.")]
        public string DeviceManufacturer { get; }
    }
}
