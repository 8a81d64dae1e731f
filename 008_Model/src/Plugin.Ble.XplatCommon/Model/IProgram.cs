/*
 * Contract for a device program. It has an index, environment ids, an input mode, category,
 * accessory and device type, state flags, and last-known volumes, gain and vent state. Change
 * notification comes from INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Model
{
    public interface IProgram : INotifyPropertyChanged, IAdvancedFeatures
    {
        ProgramIndex Index { get; }

        uint NativeEnvironmentId { get; }
        uint UnifiedEnvironmentId { get; }

        ProgramInputMode InputMode { get; }

        /// <summary>
        /// Name is settable while OriginalName is read-only, so a renamed program still exposes its
        /// first name.
        /// </summary>
        string Name { get; set; }
        string OriginalName { get; }
        ProgramCategory Category { get; }
        ProgramAccessoryType AccessoryType { get; }

        bool HasDevice { get; }
        ProgramDeviceType DeviceType { get; }

        bool IsManualProgram { get; }
        bool IsAutoDAIManualProgram { get; }
        bool IsStreamingProgram { get; }
        bool IsAutoProgram { get; }

        bool IsFitted { get; }
        bool IsAvailable { get; }

        /// <summary>
        /// The LastKnown members are settable, so callers can store values they read.
        /// </summary>
        Volume LastKnownMicrophoneVolume { get; set; }
        Volume LastKnownDeviceVolume { get; set; }

        GainInfo LastKnownGainInfo { get; set; }
        ActiveVentState ActiveVent { get; set; }
    }
}
