/*
 * Reads the demo mode configuration from JSON and pads its program list to sixteen entries. The
 * JSON must list exactly ten program descriptors. LoadDemoModeConfiguration checks that count,
 * then inserts placeholder descriptors at positions 4 and 11 through 15 in place on the
 * deserialized object. ToString is for tracing and prints an empty value when there is no
 * instrument descriptor.
 */
using System;
using Newtonsoft.Json;

namespace Model
{
    public class DemoModeConfiguration
    {
        [JsonProperty]
        public int Version { get; set; }
        [JsonProperty]
        public DemoHearingInstrumentDescriptor DemoHearingInstrumentDescriptor;

        private const int UnusedProgramCount = 6; // Index 4, 11, 12, 13, 14 and 15 not used

        public override string ToString()
        {
            return "(Version: " + Version
                + ", DemoHearingInstrumentDescriptor: " + DemoHearingInstrumentDescriptor?.ToString() + ")";
        }

        public static DemoModeConfiguration LoadDemoModeConfiguration(String demoModeConfigurationJSON)
        {
            DemoModeConfiguration config = JsonConvert.DeserializeObject<DemoModeConfiguration>(demoModeConfigurationJSON);

            // The list padded below belongs to this object, so the returned config carries the
            // padded list.
            DemoHearingInstrumentDescriptor demoHearingInstrumentDescriptor = config.DemoHearingInstrumentDescriptor;

            // Demo mode configuration must contain definitions for all programs except index 4, 11, 12, 13, 14 and 15 (not used)
            if (demoHearingInstrumentDescriptor.DemoProgramDescriptors.Count != (16 - UnusedProgramCount))
            {
                // Thrown before any insertion, so a bad count never yields a partly padded list.
                throw new ArgumentException("Demo mode configuration must contain definitions for all programs except index 4, 11, 12, 13, 14, 15 not used)");
            }
            
            // With ten entries at positions 0 to 9, this insert shifts entries 4 to 9 up to 5 to
            // 10 and leaves eleven entries. Each later insert, at 11, 12, 13, 14 and 15, then adds
            // to the end, giving sixteen entries.
            demoHearingInstrumentDescriptor.DemoProgramDescriptors.Insert(4, new DemoProgramDescriptor
            {
                Index = ProgramIndex.NotUsed
            });
            demoHearingInstrumentDescriptor.DemoProgramDescriptors.Insert(11, new DemoProgramDescriptor
            {
                Index = ProgramIndex.NotUsedA
            });
            demoHearingInstrumentDescriptor.DemoProgramDescriptors.Insert(12, new DemoProgramDescriptor
            {
                Index = ProgramIndex.NotUsedB
            });
            demoHearingInstrumentDescriptor.DemoProgramDescriptors.Insert(13, new DemoProgramDescriptor
            {
                Index = ProgramIndex.NotUsedC
            });
            demoHearingInstrumentDescriptor.DemoProgramDescriptors.Insert(14, new DemoProgramDescriptor
            {
                Index = ProgramIndex.NotUsedD
            });
            // Slot 15 gets this named index rather than a NotUsed value, but it is still one of
            // the six placeholders counted by UnusedProgramCount.
            demoHearingInstrumentDescriptor.DemoProgramDescriptors.Insert(15, new DemoProgramDescriptor
            {
                Index = ProgramIndex.AutoPhone_BTB
            });
            // The descriptor list now holds sixteen entries, ten from JSON and six placeholders.
            return config;
        }
    }
}
