using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Model;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Events;
using SmartApp.Core.Services.DataLog;
using SmartApp.Core.Services.Presets;
using SmartApp.Core.Services.Programs;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Represents a device connected over Bluetooth.
    /// </summary>
    public interface IConnectionDevice
    {
        /// <summary>
        /// Begin connecting to the device.
        /// </summary>
        event EventHandler Connecting;

        /// <summary>
        /// Connection state has changed.
        /// </summary>
        event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        /// <summary>
        /// Live Listen Mode started.
        /// </summary>
        event EventHandler<EventArgs> LiveListenModeStarted;

        /// <summary>
        /// Live Listen Mode ended.
        /// </summary>
        event EventHandler<EventArgs> LiveListenModeEnded;

        /// <summary>
        /// Event fires event before API actually changes the program, consumer often wants to only turn off mute at this stage.
        /// </summary>
        event EventHandler ActiveProgramChanging;

        /// <summary>
        /// Event fires when the program has been successfully changed.
        /// </summary>
        event EventHandler<ProgramChangedEventArgs> ActiveProgramChanged;

        event EventHandler MixInModeChanged;

        /// <summary>
        /// Program number of the active program
        /// </summary>
        /// <value>Number greater than zero is OK, returns -1 if anything fails</value>
        int ActiveProgramNumber { get; }

        /// <summary>
        /// Indicates whether either the sound processor has been discovered on this iteration of
        /// the app, or it is configured as a demoDevice.
        /// </summary>
        /// <value><c>true</c> if available; otherwise, <c>false</c>.</value>
        bool Available { get; }


        /// <summary>
        /// Checks if a connection device is of type Demo
        /// </summary>
        bool IsSoundProcessorDemo { get; }

        /// <summary>
        /// Gets the product family.
        /// </summary>
        /// <value>The product family.</value>
        SoundProcessorFamily Family { get; }

        BatteryLevel BatteryLevel { get; }

        bool HasBimodalPair { get; }

        /// <summary>
        /// Represents the program id to be used by consumers for use in <see cref="ChangeProgram"/>.
        /// Getting ProgramId from <see cref="ActiveProgramNumber"/> by <see cref="ProgramHelper.GetProgramId(int)"/>.
        /// For convenient usage, use <see cref="ProgramHelper.GetProgramByIndex(int)"/> when change program
        /// <example>
        /// connectionDevice.ChangeProgram(ProgramHelper.GetProgramByIndex(2)) // Changing program to 2.
        /// </example>
        /// </summary>
        /// <value>The program number, 0 = program 1, etc</value>
        string ProgramId { get; set; }

        int VolumeLevel { get; set; }

        bool VolumeMute { get; set; }

        int StreamingLevel { get; set; }

        bool StreamingMute { get; set; }

        int BassLevel { get; set; }

        int MiddleLevel { get; set; }

        int TrebleLevel { get; set; }

        /// <summary>
        /// Serial Number
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Side of the head on which the sp is fitted.
        /// </summary>
        Side Side { get; }

        /// <summary>
        /// Gets the last fitted HIID.
        /// </summary>
        /// <value>The last fitted identifier.</value>
        string LastFittedID { get; }

        /// <summary>
        /// Returns time (in minutes) in wireless streaming
        /// </summary>
        float TotalTimeInWirelessStreaming { get; }


        /// <summary>
        /// Returns time (in minutes) in phone streaming
        /// </summary>
        float TotalTimeInPhoneStreaming { get; }

        /// <summary>
        /// Returns total time (in minutes) the sound processor has been in use.
        /// </summary>
        float TotalUpTime { get; }

        /// <summary>
        /// Returns data logging from sound processor.
        /// </summary>
        SoundProcessorDataLogging SoundProcessorDataLogging { get; }

        /// <summary>
        /// Gets device's up time per program.
        /// </summary>
        IReadOnlyDictionary<int, float> UpTimePerProgram { get; }

        /// <summary>
        /// Represents the model id, used to lookup additional product information.
        /// </summary>
        string Model { get; }

        string ImplantId { get; }

        /// <summary>
        /// Returns the ProductModel as an instance of <see cref="ProductModel"/> derived from the <see cref="Model"/>.
        /// </summary>
        ProductModel ProductModel { get; }

        /// <summary>
        /// The type of the device
        /// </summary>
        DeviceType DeviceType { get; }

        /// <summary>
        /// Returns the manufacturer id
        /// </summary>
        string Manufacturer { get; }

        /// <summary>
        /// Gets RSSI value
        /// </summary>
        int Rssi { get; }

        /// <summary>
        /// Gets whether LiveListen mode is enabled.
        /// </summary>
        bool IsInLiveListenMode { get; }

        string HardwareRevision { get; }

        string HardwareVersion { get; }

        string FirmwareRevision { get; }

        string FirmwareVersion { get; }

        bool HasVisualIndicator { get; }

        string Identifier { get; }

        SoundProcessorState State { get; }

        bool ControlSyncEnabled { get; }

        bool HasSoundProcessor { get; }

        int NumberOfPrograms { get; }

        byte[] Hiid { get; }

        int GetFWVersionToCDIOrFDIVersion { get; }

        string Directionality { get; set; }
        string BackgroundNoiseReduction { get; set; }
        string WindNoiseReduction { get; set; }
        string ImpulseNoiseReduction { get; set; }

        bool IsInMixInMode { get; }

        bool IsPairedOnOsLevel { get; }

        List<Program> ExtractProgramsFromSoundProcessor(ProgramSide side);

        /// <summary>
        /// Assigns the hearing instrument to be used as a source of properties for manipulation
        /// in the cyveZo BLE library.
        /// </summary>
        /// <param name="hearingInstrument">Hearing instrument.</param>
        /// <param name="isDemo">If set to <c>true</c> then this api should work in demo mode..</param>
        Task SetHearingInstrument(Model.IHearingInstrument hearingInstrument, bool isDemo);

        /// <summary>
        /// Initiate a request to break the connection to a device, such as on app termination.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Instructs the device to play back a previously defined standard melody.
        /// <seealso cref="ConnectionDevice.MelodyMap"/> melody mapping per marketeering.
        /// </summary>
        void PlayMelody(Melody melody);

        /// <summary>
        /// Instructs the device to display a predefined pattern using its visual indicator.
        /// <seealso cref="ConnectionDevice.PatternMap"/> led pattern mapping per marketeering.
        /// </summary>
        /// <param name="visualIndication">Visual indication.</param>
        void IndicatePattern(VisualIndication visualIndication);

        /// <summary>
        /// Change active program.
        /// </summary>
        /// <param name="program">The program to change to.</param>
        /// <param name="applyToSoundProcessor">If should be applied, else return without any effect</param>
        void ChangeProgram(Program program, bool applyToSoundProcessor);

        /// <summary>
        /// Start reading rssi level.
        /// </summary>
        void StartReadingRssiLevel();

        /// <summary>
        /// Stops reading rssi level.
        /// </summary>
        void StopReadingRssiLevel();

        /// <summary>
        /// Sets bass + middle level + treble volume for a given program.
        /// </summary>
        /// <param name="bassLevel">Bass level.</param>
        /// <param name="middleLevel">Middle level.</param>
        /// <param name="trebleLevel">Treble level.</param>
        /// <param name="silent">If <c>true</c> the program should be changed without indication.</param>
        void SetProgramBassMiddleAndTrebleLevel(int bassLevel, int middleLevel, int trebleLevel, bool silent);

        /// <summary>
        /// Gets number of available programs
        /// </summary>
        /// <returns>Number of programs as an integer</returns>
        int GetNumberOfPrograms();

        /// <summary>
        /// Returns all program types ordered by program number in an array of strings.
        /// @data_structure
        /// </summary>
        /// <returns>Array of strings with the ordered list of program types</returns>
        IList<string> GetProgramTypesOrderByProgramNumber();

        /// <summary>
        /// Gets the configured Live Listen program.
        /// </summary>
        /// <returns>Live Listen program.</returns>
        /// <param name="side">Sound Processor side to get live listen program for.</param>
        Program GetLiveListenProgram(ProgramSide side);

        /// <summary>
        /// Read out the sound processor data log and clear the flash on the sound processor.
        /// </summary>
        Task<SoundProcessorDataLogging> ReadDataLog();

        void ApplyPreset(IPreset preset);
    }
}
