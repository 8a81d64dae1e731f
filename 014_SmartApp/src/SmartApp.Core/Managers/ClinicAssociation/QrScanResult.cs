/*
 * Holds the JSON payload of a clinic QR code, read from "version" and "id" through the
 * JsonConstructor. Null values become empty strings, so neither property is ever null.
 */
using Newtonsoft.Json;

namespace SmartApp.Core.ClinicAssociation
{
    public class QrScanResult
    {
        [JsonConstructor]
        public QrScanResult(string version, string clinicId)
        {
            Version = version ?? string.Empty;
            ClinicId = clinicId ?? string.Empty;
        }

        [JsonProperty("version")]
        public string Version { get; }

        [JsonProperty("id")]
        public string ClinicId { get; }
    }
}
