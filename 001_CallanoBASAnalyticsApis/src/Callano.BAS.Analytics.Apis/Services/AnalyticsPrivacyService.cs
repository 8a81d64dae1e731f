/*
 * Sends privacy settings through an injected IApiService and reports the outcome as a bool plus
 * ErrorMessage. Commit checks the settings' own validation first and makes no request if it fails;
 * otherwise it serializes them to JSON with Newtonsoft.Json and passes the text to AddLogAsync. A
 * non-success HTTP status is turned into a readable ErrorMessage. Exceptions thrown by AddLogAsync
 * are not caught here and reach the caller.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Callano.Bas.Analytics.Apis.DTOs;
using Callano.Bas.Analytics.Apis.Interfaces;
using Newtonsoft.Json;

namespace Callano.Bas.Analytics.Apis.Services
{
    public class AnalyticsPrivacyService : IAnalyticsPrivacyService
    {
        private readonly IApiService privacyService;

        public AnalyticsPrivacyService(IApiService privacyService)
        {
            this.privacyService = privacyService;
        }

        [ExcludeFromCodeCoverage]
        private AnalyticsPrivacyService()
        {
        }

        /// <summary>
        /// Set only on a false result and not cleared by a later success, so it describes the most
        /// recent failure.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// privacySettings must not be null, because its IsValid is read before anything else.
        /// </summary>
        public async Task<bool> Commit(PrivacySettings privacySettings)
        {
            // Attempt validation of privacy settings.
            if (!privacySettings.IsValid)
            {
                // Each validation result becomes one line of the message.
                ErrorMessage = string.Join(Environment.NewLine, privacySettings.ValidationResults.ToArray());
                return false;
            }

            // Serialize and commit the privacy settings.
            var message = JsonConvert.SerializeObject(privacySettings);
            var response = await privacyService.AddLogAsync(message);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            // Attempt to format the error response for logging and return.
            ErrorMessage = await FormatHttpResponseAsync(response);
            return false;
        }

        /// <summary>
        /// Sends a caller-built payload as is, without the validation and serialization that Commit
        /// does; the attribute hides it from IntelliSense.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public async Task<bool> CommitPayload(string payload)
        {
            // Commit the privacy settings payload.
            var response = await privacyService.AddLogAsync(payload);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            // Attempt to format the error response for logging and return.
            ErrorMessage = await FormatHttpResponseAsync(response);
            return false;
        }

        private async Task<string> FormatHttpResponseAsync(HttpResponseMessage response)
        {
            var sb = new StringBuilder();
            sb.Append("Callano Analytics (Privacy) Http Response:");
            sb.Append(Environment.NewLine);
            sb.Append(response);
            sb.Append(Environment.NewLine);

            // The body is added only when Content exists. A 403 response gives the header line,
            // then a line like "StatusCode: 403, ReasonPhrase: ..." with the headers, then the
            // body text.
            if (!(response.Content is null))
            {
                sb.Append(await response.Content.ReadAsStringAsync());
            }

            return sb.ToString();
        }
    }
}
