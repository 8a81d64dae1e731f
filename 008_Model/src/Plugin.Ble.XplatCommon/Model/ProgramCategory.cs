/*
 * Sparse explicit values. DeviceDAI aliases 255 and triggers an obsolete warning.
 */
using System;
namespace Model
{
    public enum ProgramCategory
    {
        NoDevice = 1,
        DeviceTelecoil = 200,
        DeviceStreamer = 201,
        DeviceAudioInput = 255,

        [Obsolete("Depricated, please use DeviceAudioInput instead")]
        DeviceDAI = DeviceAudioInput
    }
}
