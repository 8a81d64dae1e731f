/*
 * Holds one demo hearing instrument's model number, device id, name, default attenuation and
 * program descriptors as read from JSON, and turns them into one readable line for tracing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Model
{
    public class DemoHearingInstrumentDescriptor
    {
        [JsonProperty]
        public string ModelNumber { get; set; } = "";
        [JsonProperty]
        public UInt32 DeviceId { get; set; }
        [JsonProperty]
        public string DeviceName { get; set; } = "";
        [JsonProperty]
        public byte DefaultAttenuation { get; set; } = 170;
        /// <summary>
        /// Public field with no initializer, so it is null unless the JSON supplies it.
        /// </summary>
        [JsonProperty]
        public List<DemoProgramDescriptor> DemoProgramDescriptors;

        public override string ToString()
        {
            // Each program descriptor adds its own ToString text, separated by commas.
            return "(ModelNumber: '" + ModelNumber
                + "', DeviceId: " + DeviceId
                + ", DeviceName: '" + DeviceName
                + "', DefaultAttenuation: " + DefaultAttenuation
                + ", DemoProgramDescriptors: " + String.Join(", ", DemoProgramDescriptors) + ")";
        }
    }
}
