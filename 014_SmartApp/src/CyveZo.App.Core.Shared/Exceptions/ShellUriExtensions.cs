/*
 * Rewrites entries in a ShellUri's JSON payload and returns a new ShellUri with the same base URL,
 * leaving the input instance unchanged. The payload must parse as a JSON object.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SmartApp.Core.Exceptions
{
    public static class ShellUriExtensions
    {
        public static ShellUri SetValueInPayload(this ShellUri uri, string paramName, string value)
        {
            var jsonObject = JObject.Parse(uri.Payload);
            // Indexer assignment adds the key if it is absent and overwrites it if it is present.
            jsonObject[paramName] = value;
            return new ShellUri(uri.BaseUrl, jsonObject.ToString());
        }

        public static ShellUri SetValueInPayload(this ShellUri uri, List<(string ParamName, string value)> parameters)
        {
            var jsonObject = JObject.Parse(uri.Payload);
            for (int i = 0; i < parameters.Count; i++)
            {
                // Entries apply in list order, so if a name appears twice, the later value wins.
                jsonObject[parameters[i].ParamName] = parameters[i].value;
            }
            return new ShellUri(uri.BaseUrl, jsonObject.ToString());
        }
    }
}
