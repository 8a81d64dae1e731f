/*
 * Error reply read from JSON. Newtonsoft calls the internal constructor, matching its error,
 * atlas_code and error_description parameters to JSON keys, and the values are exposed read-only.
 */
using Newtonsoft.Json;

namespace SmartApp.Core.Services.Onboarding
{
    public class RequestError
    {
        public string Name { get; }

        public int AtlasCode { get; }

        public string Description { get; }

        [JsonConstructor]
        internal RequestError(string error, int atlas_code, string error_description)
        {
            this.Name = error;
            this.AtlasCode = atlas_code;
            this.Description = error_description;
        }
    }
}
