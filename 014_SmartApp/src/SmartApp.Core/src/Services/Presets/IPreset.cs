/*
 * Read-only description of a sound preset: its identity, icon, tone cut-offs and offsets, and
 * noise and directionality settings.
 */
namespace SmartApp.Core.Services.Presets
{
    public interface IPreset
    {
        string ProgramType { get; }
        string Name { get; }
        int Id { get; }
        bool IsMiddleSupported { get; }
        int FirstCutOffFrequency { get; }
        /// <summary>
        /// SecondCutOffFrequency and MidOffset are nullable, so a preset may have no value for
        /// them. The first cut-off and the bass and treble offsets are non-nullable ints.
        /// </summary>
        int? SecondCutOffFrequency { get; }
        int BassOffSet { get; }
        int? MidOffset { get; }
        int TrebleOffset { get; }
        string IconName { get; }
        string BackgroundNoiseReduction { get; }
        string ImpulseNoiseReduction { get; }
        string WindNoiseReduction { get; }
        string Directionality { get; }
    }
}
