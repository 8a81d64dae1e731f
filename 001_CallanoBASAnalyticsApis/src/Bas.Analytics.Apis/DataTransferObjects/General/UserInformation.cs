using Callano.Bas.Analytics.Apis.Core.DTOs;
using Callano.Bas.Analytics.Apis.Common.Services;
using Callano.Bas.Analytics.Apis.Common.Validation;
using System.Diagnostics.CodeAnalysis;

namespace Callano.Bas.Analytics.Apis.DTOs.General
{
    /// <inheritdoc />
    /// <exception cref="ValidationException"></exception>
    public class UserInformation : ValidatableObject
    {
        /// <inheritdoc />
        public UserInformation(string deviceId, string accountType, Geolocation geoLocation)
        {
            // Null or empty device ids become null, so DeviceId holds either null or the service's
            // output.
            DeviceId = string.IsNullOrEmpty(deviceId) ? null : ObfuscateServiceSha256.Obfuscate(deviceId);
            AccountType = accountType;
            Location = geoLocation;
        }

        #region Constructor for Json Deserializer

        [ExcludeFromCodeCoverage]
        UserInformation() { }

        #endregion

        public string DeviceId { get; }
        public string AccountType { get; }        
        public Geolocation Location { get; }
    }
}
