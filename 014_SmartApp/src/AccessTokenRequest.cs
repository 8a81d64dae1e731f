/*
 * Holds an access token and its expiry, read from JSON. The constructor parses the expiry string
 * and uses the current local time when parsing fails.
 */
using Newtonsoft.Json;
using System;

namespace SmartApp.Core.Services.Onboarding
{
    internal class AccessTokenRequest
    {
        [JsonProperty(PropertyName = "access_token")]
        public string TokenValue { get; }

        [JsonProperty(PropertyName = "access_token_expiry")]
        public DateTime ExpiryDate { get; }

        [JsonConstructor]
        public AccessTokenRequest(string access_token, string access_token_expiry)
        {
            this.TokenValue = access_token;
            try
            {
                this.ExpiryDate = DateTime.Parse(access_token_expiry);
            }
            catch
            {
                // Any exception from DateTime.Parse, such as a null or malformed string, lands
                // here, so deserialization never fails on a bad expiry.
                this.ExpiryDate = DateTime.Now;
            }
        }
    }
}
