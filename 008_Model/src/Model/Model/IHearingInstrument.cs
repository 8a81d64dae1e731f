/*
 * Defines one hearing instrument as the app sees it: identity, side and connection state, battery
 * and charging, programs, volumes, mix-in, gains, melody and LED, plus storage, snapshot, remote
 * fine-tuning, factory reset and in-situ operations. Property changes surface through
 * INotifyPropertyChanged. Several operations come in pairs: an event typed by an async delegate
 * alongside a method of the same name, and settable properties that have a Set or Persist
 * counterpart with extra options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace Model
{
    public interface IHearingInstrument : INotifyPropertyChanged
    {
        /// <summary>
        /// Held as a string, while IConnectionManager.GetTrustedBondInformation takes a Guid, so
        /// callers must convert between the two.
        /// </summary>
        string UUID { get; }
        HearingInstrumentSide Side { get; }
        HearingInstrumentState State { get; }
        bool IsInUse { get; }
        double ConnectingProgress { get; }
        RSSIInfo RSSI { get; }
        HearingInstrumentInfo Info { get; }
        byte BatteryLevel { get; }

        byte[] FittingData { get; }

        // Battery
        bool IsBatteryLevelLow { get; }
        bool IsBatteryFull { get; }
        bool BatteryChargingSupported { get; }
        HIBatteryChargingState BatteryChargingState { get; }
        bool IsInCharger{ get; }
        bool IsBatteryInMaintenance { get; }
        
        HILLBondState LLBondState { get; }

        // Programs
        IReadOnlyList<IProgram> AllPrograms { get; }
        IReadOnlyList<IProgram> ManualPrograms { get; }

        IReadOnlyList<IProgram> StreamingPrograms { get; }
        IReadOnlyList<IProgram> AutoPrograms { get; }
        IReadOnlyList<IProgram> StdFeaturesPrograms { get; }
        IReadOnlyList<IProgram> FittedPrograms { get; }
        byte NbOfFittedManualPrograms { get; }
        bool HasAutoDAIManualProgram { get;}
        /// <summary>
        /// Settable alongside ActiveVent below, which holds the vent state as VentClosed or
        /// VentOpen.
        /// </summary>
        bool HasActiveVent { get; set; }
        IReadOnlyList<IProgram> FittedAutoPrograms { get; }
        IReadOnlyList<IProgram> AvailablePrograms { get; }

        /// <summary>
        /// Settable here and also through IHearingSystem.SetSelectedProgramIndex, which adds a
        /// forceProgramChange option that this setter lacks.
        /// </summary>
        ProgramIndex SelectedProgramIndex { get; set; }
        bool OngoingProgramChange { get; }
        uint AvailableProgramsVersion { get; }
        
        /// <summary>
        /// Also set by SetLastFittedId, which takes a persist flag that the setter lacks;
        /// PersistLastFittedID is a separate async step.
        /// </summary>
        ulong LastFittedId { get; set; }

        /// <summary>
        /// The default volumes are read-only, while MicrophoneVolume and DeviceVolume below are
        /// settable.
        /// </summary>
        Volume DefaultMicrophoneVolume { get; }
        Volume DefaultDeviceVolume { get; }
        Volume MicrophoneVolume { get; set; }
        Volume DeviceVolume { get; set; }

        // Mix-in
        bool HasDevice { get; }
        bool IsDeviceConnected { get; }
        bool MixInSupported { get; }
        HIMixInState MixInState { get; }
        bool IsStreamingAudio { get; }
        bool IsRemoteControlPaired { get; }
        bool IsBTBPaired { get; }

        // Satisfy and Gains
        bool SatisfyActivated { get; }
        ushort SatisfyProgress { get; }
        bool OngoingSatisfy { get; }

        bool GainInfoEnabled { get; }
        /// <summary>
        /// The setter has no melody option; SetGainInfo takes playMelody, which defaults to true.
        /// </summary>
        GainInfo GainInfo { get; set; }
        bool EnableStickyVolumeControl { get; set; }

        // SealingStatus
        bool SealingStatus { get; }


        // Factory Reset
        FactoryResetState FactoryResetState { get; set; }

        /// <summary>
        /// A settable list; ReadSupportedFeatures is the async read, and
        /// IHearingSystem.IsFeatureSupportedInBothInstruments checks a feature across both
        /// instruments.
        /// </summary>
        List<SupportedFeatures> SupportedHIFeatures { get; set; }


        /// <summary>
        /// Settable with a HearingInstrumentMelody value; IHearingSystem.PlayMelody works across
        /// the system and adds a one-side option.
        /// </summary>
        HearingInstrumentMelody Melody { get; set; }
        HearingInstrumentLed Led { get; set; }

        bool IsRFTEnabled { get; }
        bool IsRFUEnabled { get; }

        Place LastKnownLocation { get; set; }

        /// <summary> Flag for when the property is getting or setting data in the hi in multiple steps
        /// </summary>
        bool IsBatchUpdating { get; set; }

        bool IsReceiverInEarSupported { get; set; }
        byte[] ReceiverInEar { get; set; }
        ActiveVentState ActiveVent { get; set; }
        /// <summary> Asynchronous method for setting device data to any HI storage
        /// </summary>
        Task SetStorageData(byte[] data, int offset = 0);

        /// <summary> Asynchronous method for getting device data from any HI storage
        /// </summary>
        Task<byte[]> GetStorageData(int offset = 0);

        /// <summary>
        /// Takes a HearingInstrumentSelfFittingState: NotStarted, assessment, or personalization
        /// demo.
        /// </summary>
        Task SetSelfFittingState(HearingInstrumentSelfFittingState state);
        
        /// <summary>
        /// FactoryResetState holds the reset codes: Idle, Started, Finished, or one of three
        /// failure values.
        /// </summary>
        Task StartFactoryReset();

        IProgram GetProgramForIndex(ProgramIndex programIndex);
        IProgram GetSelectedProgram();
        bool IsSelectedProgramAtFittedValues();
        /// <summary>
        /// playMelody defaults to true, so a call with no argument asks for a melody.
        /// </summary>
        void ResetSelectedProgramToFittedValues(bool playMelody = true);
        uint[] GetNativeEnvironmentIdsArray();
        byte[] GetAllStdFeaturesArray();
        void SetGainInfo(GainInfo gainInfoParam, bool playMelody = true);
        void SetLastFittedId(ulong id, bool persist);
        event ProgramChangeInitiated ProgramChangeInitiated;
        event ProgramChangeCompleted ProgramChangeCompleted;
        event ConnectionProgressChanged ConnectionProgressChanged;
        event BatteryLowMelodyPlayed BatteryLowMelodyPlayed;
        event System.EventHandler<RSSIUpdatedEventArgs> RSSIUpdated;

        /// <summary>
        /// These events are typed by delegates that return a task; with several handlers attached,
        /// invoking such an event yields only the last handler's task.
        /// </summary>
        event GetAllGainDataArrayAsync OnGetAllGainDataArrayAsync;
        Task<byte[]> GetAllGainDataArrayAsync();

        event GetADLInfoAsync OnGetADLInfoAsync;
        Task<ADLInfo> GetADLInfoAsync();


        event GetChallengeResponseAsync OnGetChallengeResponseAsync;
        Task<byte[]> GetChallengeResponseAsync(byte[] challenge);

        event GetDeviceHistoryRecordAsync OnGetDeviceHistoryRecordAsync;
        /// <summary>
        /// Takes a challenge byte array, as GetChallengeResponseAsync does;
        /// GettingDeviceHistoryRecord below flags a request in progress.
        /// </summary>
        Task<byte[]> GetDeviceHistoryRecordAsync(byte[] challenge);
        bool GettingDeviceHistoryRecord { get; }

        /// <summary>
        /// The event keeps the byte-array delegate type, matching the obsolete overload rather than
        /// the RemoteFineTuningPackageData one.
        /// </summary>
        event ApplyRemoteFineTuningPackageAsync OnApplyRemoteFineTuningPackageAsync;
        Task ApplyRemoteFineTuningPackageAsync(RemoteFineTuningPackageData remoteFineTuningPackageData, IProgress<double> progressObserver = null, CancellationToken? token = null);

        [Obsolete("Use Task ApplyRemoteFineTuningPackageAsync(RemoteFineTuningPackageData remoteFineTuningPackageData, IProgress<double> progressObserver = null, CancellationToken? token = null) instead.")]
        Task ApplyRemoteFineTuningPackageAsync(byte[] rftInitialAuthenticationPackage, byte[] encryptedFittingBlock, System.IProgress<double> progressObserver = null, CancellationToken? token = null);

        bool ApplyingRemoteFineTuningPackage { get; }

        /// <summary>
        /// settingMask defaults to SnapshotContents.All; the snapshot can later go to ApplySnapshot
        /// here or on IHearingSystem.
        /// </summary>
        HearingInstrumentSnapshot CreateSnapshot(SnapshotContents settingMask = SnapshotContents.All);
        Task ApplySnapshot(HearingInstrumentSnapshot snapshot);

        Task ReadSupportedFeatures();

        /// <summary>
        /// IHearingSystem also declares PersistGains and PersistFeatures at system level.
        /// </summary>
        Task PersistLastFittedID();
        Task PersistGains();
        Task PersistFeatures();
        
        Task SetDeviceName(string username);

        /// <summary>
        /// The returned session has its own HearingInstrument property and ends with Cancel or
        /// Exit.
        /// </summary>
        Task<IInsituApplication> StartInsituAsync();
    }
}
