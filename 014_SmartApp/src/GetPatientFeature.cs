/*
 * JSON model that maps the availableFeatures array onto Features.
 */
using Newtonsoft.Json;

namespace SmartApp.Core.Services.Onboarding
{
    public class GetPatientFeature
    {
        [JsonProperty("availableFeatures")]
        public string[] Features { get; set; }
    }
}
