using System;
namespace Model
{
    [Flags]
    public enum SnapshotContents
    {
        Program = 1 << 0,
        MicrophoneVolume = 1 << 1,
        DeviceVolume = 1 << 2,
        StandardFeatures = 1 << 3, // One/Multi-M, Adaptive, Noice Reduction, Wind Noise Reduction, Sensogram Shaping
        TSGFeature = 1 << 4,
        BassMiddleTreble = 1 << 5, // Bass, Middle, Treble
        GainHandles = 1 << 6, // Microphone gain, AoC gain

        All = Program | MicrophoneVolume | DeviceVolume
                | BassMiddleTreble | GainHandles | StandardFeatures | TSGFeature
    }
}
