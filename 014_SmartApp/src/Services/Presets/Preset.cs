/*
 * Describes one equalizer preset: its program type, crossover frequencies, bass, mid and treble
 * offsets, and noise-reduction and directionality settings.
 */
using Newtonsoft.Json;

namespace SmartApp.Core.Services.Presets
{
    public class Preset : IPreset
    {
        public string ProgramType { get; set; }
        public string Name { get; set; }
        public bool IsMiddleSupported { get; set; }
        public int FirstCutOffFrequency { get; set; }
        /// <summary>
        /// Nullable, so a preset can leave out a second cut-off frequency or a mid offset.
        /// </summary>
        public int? SecondCutOffFrequency { get; set; }
        public int BassOffSet { get; set; }
        public int? MidOffset { get; set; }
        public int TrebleOffset { get; set; }
        public int Id { get; set; }
        public string IconName { get; set; }
        public string BackgroundNoiseReduction { get; set; }
        public string ImpulseNoiseReduction { get; set; }
        public string WindNoiseReduction { get; set; }
        public string Directionality { get; set; }
    }
}
