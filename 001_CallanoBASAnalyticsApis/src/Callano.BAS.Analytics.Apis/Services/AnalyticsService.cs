/*
 * Commits SmartAppStatistics through an injected IApiService and returns success as a bool, with
 * details in ErrorMessage. Commit runs the object's validation first and returns false without any
 * request when it fails. Valid statistics are serialized to JSON with Newtonsoft.Json and sent by
 * AddLogAsync, and a non-success status code is formatted into text. Errors thrown by the API
 * service propagate unchanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Callano.Bas.Analytics.Apis.Interfaces;
using Newtonsoft.Json;
using Callano.Bas.Analytics.Apis.DTOs;
using System.Net.Http;
using System.Text;

namespace Callano.Bas.Analytics.Apis.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        /// <summary>
        /// Handles every request; the factory supplies a StatisticsService built from the
        /// subscription key.
        /// </summary>
        private readonly IApiService statisticsService;

        public AnalyticsService(IApiService statisticsService)
        {
            this.statisticsService = statisticsService;
        }

        [ExcludeFromCodeCoverage]
        private AnalyticsService()
        {
        }

        /// <summary>
        /// Written only when a commit returns false; a later success leaves the old text in place.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public async Task<bool> Commit(SmartAppStatistics statistics)
        {
            // Attempt validation of smart app statistics.
            if (!statistics.IsValid)
            {
                // For example, two failed rules give a two-line message, one result per line.
                ErrorMessage = string.Join(Environment.NewLine, statistics.ValidationResults.ToArray());
                return false;
            }

            // Serialize and commit the analytics statistics.
            var message = JsonConvert.SerializeObject(statistics);
            var response = await statisticsService.AddLogAsync(message);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            // Attempt to format the error response for logging and return.
            ErrorMessage = await FormatHttpResponseAsync(response);
            return false;
        }

        /// <summary>
        /// Posts raw text exactly as given, so the caller is responsible for its shape and content.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public async Task<bool> CommitPayload(string payload)
        {
            // Commit the analytics statistics payload.
            var response = await statisticsService.AddLogAsync(payload);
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
            sb.Append("Callano Analytics Http Response:");
            sb.Append(Environment.NewLine);
            sb.Append(response);
            sb.Append(Environment.NewLine);

            // The response summary, status code, reason and headers, comes first, and the body is
            // read and added only when Content is not null.
            if (!(response.Content is null))
            {
                sb.Append(await response.Content.ReadAsStringAsync());
            }

            return sb.ToString();
        }
    }
}
