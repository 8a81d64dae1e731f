/*
 * Parses a login callback fragment of key=value pairs joined by & into a bearer token, its expiry,
 * a refresh token and a SyncToken built from three replication_token entries; the constructor
 * throws ArgumentException on a null or empty fragment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SmartApp.ViewModel.Onboarding
{
    public class LoginTokenResponse
    {
        public LoginTokenResponse(string fragment)
        {
            if (string.IsNullOrEmpty(fragment))
            {
                throw new ArgumentException("Fragment string null or empty.");
            }

            // Each match is one key with an optional =value; "a=1&b" yields a→"1" and b→"", since
            // group 3 is empty when no = follows.
            var fragmentCollection = Regex.Matches(fragment, "([^?=&]+)(=([^&]*))?");
            var parametersDictionary = new Dictionary<string, string>();
            foreach (Match match in fragmentCollection)
            {
                // Dictionary.Add throws ArgumentException if a key appears twice in the fragment.
                parametersDictionary.Add(match.Groups[1].Value, match.Groups[3].Value);
            }

            // The indexer throws KeyNotFoundException when this or any later required key is
            // missing.
            var bearerToken = parametersDictionary["access_token"];
            var refreshToken = parametersDictionary["refresh_token"];
            // The TryParse result is ignored; if parsing fails the expiry stays default(DateTime),
            // which is DateTime.MinValue.
            DateTime.TryParse(parametersDictionary["access_token_expiry"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var bearerTokenExpiry);

            var cookieName = parametersDictionary["replication_token.cookie_name"];
            var sessionId = parametersDictionary["replication_token.session_id"];
            var userName = parametersDictionary["replication_token.user_name"];

            SyncToken = new SyncToken(cookieName, sessionId, userName);
            BearerToken = bearerToken;
            BearerTokenExpiryDate = bearerTokenExpiry;
            RefreshToken = refreshToken;
        }

        public string BearerToken { get; }
        public DateTime BearerTokenExpiryDate { get; }
        public string RefreshToken { get; }
        public SyncToken SyncToken { get; }
    }
}
