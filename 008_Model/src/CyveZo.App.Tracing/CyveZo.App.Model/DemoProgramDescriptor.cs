/*
 * Describes one demo program slot as read from JSON: index, fitted flag, environment id, name,
 * category, input mode, accessory type and a string map of standard features. ToString builds a
 * trace line field by field with a StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Model
{
    public class DemoProgramDescriptor
    {
        [JsonProperty]
        public ProgramIndex Index { get; set; }
        [JsonProperty]
        public bool IsFitted { get; set; }
        [JsonProperty]
        public uint EnvironmentId { get; set; }
        /// <summary>
        /// The placeholders that DemoModeConfiguration creates set only Index, so they keep this
        /// name and the NoDevice category.
        /// </summary>
        [JsonProperty]
        public string Name { get; set; } = "N/A";
        [JsonProperty]
        public ProgramCategory Category { get; set; } = ProgramCategory.NoDevice;
        [JsonProperty]
        public ProgramInputMode InputMode { get; set; }
        [JsonProperty]
        public ProgramAccessoryType AccessoryType { get; set; }
        [JsonProperty]
        public Dictionary<string, string> StandardFeatures;

        public override string ToString()
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            result.Append("(");
            result.Append("Index: " + Index
                + ", IsFitted: " + IsFitted
                + ", EnvironmentId: " + EnvironmentId
                + ", InputMode: " + InputMode
                + ", Name: '" + Name + "'"
                + ", Category: " + Category
                + ", AccessoryType: " + AccessoryType);
            result.Append(", StandardFeatures: ");

            // StandardFeatures has no initializer, so it is null when the JSON leaves it out and
            // in every placeholder. That case prints as null.
            if (StandardFeatures != null)
            {
                result.Append("{");

                result.Append(
                    String.Join(", ",
                        StandardFeatures
                        .Select(kv => "'" + kv.Key + "'='" + kv.Value + "'")
                        )
                    );

                result.Append("}");
            }
            else
            {
                result.Append("null");
            }

            result.Append(")");

            return result.ToString();
        }
    }
}
