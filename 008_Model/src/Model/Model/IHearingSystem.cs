/*
 * Defines a hearing system whose instruments are reachable as a list, by side, or by HIID. Many
 * methods aggregate over the instruments: pairing, connection, charging, battery and feature
 * queries. Others act on all of them, such as program selection, melodies, gain alignment,
 * snapshots and persistence. Configuration and fitting changes are announced through two events.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Model
{
    public interface IHearingSystem : INotifyPropertyChanged
    {
        event HearingSystemConfigurationChanged HearingSystemConfigurationChanged;
        event HearingSystemFittingChanged HearingSystemFittingChanged;

        IReadOnlyList<IHearingInstrument> HearingInstruments { get; }
        IHearingInstrument HILeft { get; }
        IHearingInstrument HIRight { get; }

        void ForgetHearingSystemConfiguration();
        HearingSystemConfiguration GetHearingSystemConfiguration();
        IHearingInstrument GetHearingInstrumentForSide(HearingInstrumentSide side);
        IHearingInstrument GetHearingInstrumentWithHIID(byte[] hiid);
        bool AnyPairedHearingInstruments();
        bool AnyConnectingHearingInstruments();
        bool AnyConnectedHearingInstruments();

        bool IsHIsCharging();
        bool IsAnyHIsCharging();
        bool HearingSystemFullyConnected();
        IHearingInstrument GetPairedHearingInstrument();
        IReadOnlyList<IHearingInstrument> GetPairedHearingInstruments();
        IHearingInstrument GetConnectedHearingInstrument();
        IReadOnlyList<IHearingInstrument> GetConnectedHearingInstruments();

        IHearingInstrument GetHearingInstrumentWithBestAvailableState();
        /// <summary>
        /// Returns HearingSystemBatterySetup flags, where MixedBatteryTypes (3) equals
        /// RechargeableOnly combined with NonRechargeableOnly.
        /// </summary>
        HearingSystemBatterySetup GetHearingSystemBatterySetup();
        bool AnyConnectedDevices();
        bool AnyConnectivityIssues();
        bool AnyEmptyBatteries();
        bool AnyLowBatteries();
        bool AnyInstrumentsOTC();
        /// <summary>
        /// Besides the instrument-level SelectedProgramIndex setter, this adds forceProgramChange,
        /// which defaults to false.
        /// </summary>
        void SetSelectedProgramIndex(ProgramIndex programIndex, bool forceProgramChange = false);
        void SetProgramName(string name, ProgramIndex programIndex);
        /// <summary>
        /// Forms a check-then-act pair with AlignGainInfo below.
        /// </summary>
        bool IsGainInfoMisaligned();
        void AlignGainInfo();
        /// <summary>
        /// limitToOneSide is required, unlike the instrument-level Melody property, which has no
        /// side option.
        /// </summary>
        void PlayMelody(HearingInstrumentMelody melody, bool limitToOneSide);

        bool AnyEnabledFeaturesForStdFeaturesPrograms();
        bool AnyEnabledSoundEnhancerFeaturesForStdFeaturesPrograms();
        bool AnyEnabledHighLevelSoundEnhancerFeaturesForStdFeaturesPrograms();
        bool AnyEnabledTinnitusManagerFeaturesForStdFeaturesPrograms();
        bool AnyEnabledHighLevelTinnitusManagerFeaturesForStdFeaturesPrograms();
        /// <summary>
        /// Takes a feature by its string name, unlike IsFeatureSupportedInBothInstruments, which
        /// takes a SupportedFeatures value.
        /// </summary>
        bool IsFeatureEnabledForAnyStdFeaturesPrograms(string featureName);


        bool IsFeatureSupportedInBothInstruments(SupportedFeatures feature);

        /// <summary>
        /// System-level counterparts of the same-named IHearingInstrument methods.
        /// </summary>
        Task ApplySnapshot(HearingInstrumentSnapshot snapshot);
        Task PersistGains();
        Task PersistFeatures();
    }
}
