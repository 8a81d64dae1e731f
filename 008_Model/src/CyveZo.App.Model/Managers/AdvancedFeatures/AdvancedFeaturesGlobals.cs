using System.Collections.Generic;

namespace Model
{
    public static class AdvancedFeaturesGlobals
    {
        public const string FeatureNamePNR = "Pnr.Mode";

        public const string FeatureNameBeamwidthLevel = "Directionality.BeamwidthLevel";

        public const string FeatureNameBandsplitLevel = "Directionality.BandsplitLevel";

        public const string FeatureNameSpeechFocus = "Speech.Focus";

        public const string FeatureNameWindNoiseReduction = "WindNoiseReduction";

        public const string FeatureNameImpulseNoiseReduction = "ImpulseNoiseReductionModeRecipe";

        public const string FeatureNameFocusMode = "AutoSteeringBass5Mode";

        public const string FeatureNameAgciTimeConstant = "AgciTimeConstantMode";

        public const string FeatureNameExpansion = "Expansion";


        public const string FeatureValueNamePNRDisable = "Disable";

        public const string FeatureValueNamePNROffPerEnvironment = "Off - PerEnvironment";

        public const string FeatureValueNamePNROff = "Off";

        public const string FeatureValueNamePNRVeryMild = "Very Mild";

        public const string FeatureValueNamePNRMild = "Mild";

        public const string FeatureValueNamePNRModerate = "Moderate";

        public const string FeatureValueNamePNRMedium = "Medium";

        public const string FeatureValueNamePNRStrong = "Strong";

        public const string FeatureValueNamePNRVeryStrong = "Very Strong";

        public const string FeatureValueNamePNRPerEnvironment = "PerEnvironment";

        public const string FeatureValueNameBeamwidthLevelDynamic = "ABWA Dynamic";

        public const string FeatureValueNameBeamwidthLevelWide = "ABWA Wide";

        public const string FeatureValueNameBeamwidthLevelMedium = "ABWA Medium";

        public const string FeatureValueNameBeamwidthLevelNarrow = "ABWA Narrow";

        public const string FeatureValueNameBandsplitLevelHigh = "High";

        public const string FeatureValueNameBandsplitLevelMedium = "Medium";

        public const string FeatureValueNameBandsplitLevelMild = "Mild";

        public const string FeatureValueNameBandsplitLevelLow = "Low";

        public const string FeatureValueNameSpeechFocusAutomatic = "SF Automatic";

        public const string FeatureValueNameSpeechFocusWideLow = "SF Wide Low";

        public const string FeatureValueNameSpeechFocusWideMild = "SF Wide Mild";

        public const string FeatureValueNameSpeechFocusMedium = "SF Medium";

        public const string FeatureValueNameSpeechFocusNarrow = "SF Narrow";

        public const string FeatureValueNameWindNoiseReductionOff = "Off";

        public const string FeatureValueNameWindNoiseReductionMild = "Mild";

        public const string FeatureValueNameWindNoiseReductionMedium = "Medium";

        public const string FeatureValueNameWindNoiseReductionStrong = "Strong";

        public const string FeatureValueNameImpulseNoiseReductionOff = "Off";

        public const string FeatureValueNameImpulseNoiseReductionMild = "Mild";

        public const string FeatureValueNameImpulseNoiseReductionModerate = "Moderate";

        public const string FeatureValueNameImpulseNoiseReductionStrong = "Strong";

        public const string FeatureValueNameFocusModeAuto = "Automatic";

        public const string FeatureValueNameFocusModeNarrow = "Narrow";

        public const string FeatureValueNameFocusModeWide = "Wide";

        public const string FeatureValueAgciTimeConstantSlow = "Slow";

        public const string FeatureValueAgciTimeConstantSyllabic = "Syllabic";

        public const string FeatureValueAgciTimeConstantFast = "Fast";

        public const string FeatureValueAgciTimeConstantModerate = "Moderate";
        public const string FeatureValueExpansionOff = "Off";

        public const string FeatureValueExpansionMild = "Mild";

        public const string FeatureValueExpansionMedium = "Medium";

        public const string FeatureValueExpansionModerate = "Moderate";

        public const string FeatureValueExpansionStrong = "Strong";

        public const string FeatureValueExpansionTelecoilMild = "TelecoilMild";

        public const string FeatureValueExpansionTelecoilMedium = "TelecoilMedium";

        public const string FeatureValueExpansionTelecoilModerate = "TelecoilModerate";

        public const string FeatureNameLowpassCutoffFrequency = "Tsg.LowpassCutoffFrequency";

        public const string FeatureNameHighpassCutoffFrequency = "Tsg.HighpassCutoffFrequency";

        public const string FeatureNameAmplitudeModulation = "Tsg.AmplitudeModulationAttenuation";

        public const string FeatureNameNatucyveZos = "Tsg.NaturalSound";

        public const string FeatureNameNatucyveZosUnified = "Tsg.NaturalSound.Unified";

        public const string FeatureValueNameLowpassCutoffFrequencyOff = "Off";

        public const string FeatureValueNameLowpassCutoffFrequency2000Hz = "2000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency3000Hz = "3000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency4000Hz = "4000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency5000Hz = "5000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency6000Hz = "6000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency8000Hz = "8000" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequencyOff = "Off";

        public const string FeatureValueNameHighpassCutoffFrequency500Hz = "500" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequency750Hz = "750" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequency1000Hz = "1000" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequency1500Hz = "1500" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequency2000Hz = "2000" + "Hz";

        public const string FeatureValueNameAmplitudeModulationOff = "Off";

        public const string FeatureValueNameAmplitudeModulationMild = "Mild";

        public const string FeatureValueNameAmplitudeModulationModerate = "Moderate";

        public const string FeatureValueNameAmplitudeModulationStrong = "Strong";

        public const string FeatureValueNameNatucyveZosOff = "Off";

        public const string FeatureValueNameNatucyveZosBeachWavesOnRockLeft = "Beach waves on rock-Left";

        public const string FeatureValueNameNatucyveZosBrookLeft = "Brook-Left";

        public const string FeatureValueNameNatucyveZosIdyllicBeachLeft = "Idyllic beach-Left";

        public const string FeatureValueNameNatucyveZosOceanSurfLeft = "Ocean surf-Left";

        public const string FeatureValueNameNatucyveZosOceanWavesLeft = "Ocean waves-Left";

        public const string FeatureValueNameNatucyveZosOceanWavesOnShoreLeft = "Ocean waves on shore-Left";

        public const string FeatureValueNameNatucyveZosBeachWavesOnRockRight = "Beach waves on rock-Right";

        public const string FeatureValueNameNatucyveZosBrookRight = "Brook-Right";

        public const string FeatureValueNameNatucyveZosIdyllicBeachRight = "Idyllic beach-Right";

        public const string FeatureValueNameNatucyveZosOceanSurfRight = "Ocean surf-Right";

        public const string FeatureValueNameNatucyveZosOceanWavesRight = "Ocean waves-Right";

        public const string FeatureValueNameNatucyveZosOceanWavesOnShoreRight = "Ocean waves on shore-Right";

        public const string FeatureValueNameNatucyveZosUnifiedOff = "Off";

        public const string FeatureValueNameNatucyveZosUnifiedBeachWavesOnRock = "Beach waves on rock";

        public const string FeatureValueNameNatucyveZosUnifiedBrook = "Brook";

        public const string FeatureValueNameNatucyveZosUnifiedIdyllicBeach = "Idyllic beach";

        public const string FeatureValueNameNatucyveZosUnifiedOceanSurf = "Ocean surf";

        public const string FeatureValueNameNatucyveZosUnifiedOceanWaves = "Ocean waves";

        public const string FeatureValueNameNatucyveZosUnifiedOceanWavesOnShore = "Ocean waves on shore";


        public static IReadOnlyList<string> FeatureNamesSoundEnhancer => new List<string>
        {
            FeatureNamePNR,
            FeatureNameBeamwidthLevel,
            FeatureNameBandsplitLevel,
            FeatureNameSpeechFocus,
            FeatureNameWindNoiseReduction,
            FeatureNameImpulseNoiseReduction
        };

        public static IReadOnlyList<string> FeatureNamesLowLevelSoundEnhancer => new List<string>
        {
            FeatureNamePNR,
            FeatureNameBeamwidthLevel,
            FeatureNameBandsplitLevel,
            FeatureNameWindNoiseReduction,
            FeatureNameImpulseNoiseReduction
        };
        public static IReadOnlyList<string> FeatureNamesHighLevelSoundEnhancer => new List<string>
        {
            FeatureNamePNR,
            FeatureNameSpeechFocus,
            FeatureNameWindNoiseReduction,
            FeatureNameImpulseNoiseReduction
        };
        public static IReadOnlyList<string> FeatureValueNamesPNROrderedList => new List<string>
        {
            FeatureValueNamePNROff,
            FeatureValueNamePNRVeryMild,
            FeatureValueNamePNRMild,
            FeatureValueNamePNRModerate,
            FeatureValueNamePNRMedium,
            FeatureValueNamePNRStrong,
            FeatureValueNamePNRVeryStrong
        };

        public static IReadOnlyList<string> FeatureValueNamesBeamwidthLevelOrderedList => new List<string>
        {
            FeatureValueNameBeamwidthLevelWide,
            FeatureValueNameBeamwidthLevelMedium,
            FeatureValueNameBeamwidthLevelNarrow
        };

        public static IReadOnlyList<string> FeatureValueNamesBandsplitLevelOrderedList => new List<string>
        {
            FeatureValueNameBandsplitLevelHigh,
            FeatureValueNameBandsplitLevelMedium,
            FeatureValueNameBandsplitLevelMild,
            FeatureValueNameBandsplitLevelLow
        };

        public static IReadOnlyList<string> FeatureValueNamesSpeechFocusOrderedList => new List<string>
        {
            FeatureValueNameSpeechFocusAutomatic,
            FeatureValueNameSpeechFocusWideLow,
            FeatureValueNameSpeechFocusWideMild,
            FeatureValueNameSpeechFocusMedium,
            FeatureValueNameSpeechFocusNarrow
        };

        public static IReadOnlyList<string> FeatureValueNamesWindNoiseReductionOrderedList => new List<string>
        {
            FeatureValueNameWindNoiseReductionMild,
            FeatureValueNameWindNoiseReductionMedium,
            FeatureValueNameWindNoiseReductionStrong
        };

        public static IReadOnlyList<string> FeatureValueNamesImpulseNoiseReductionOrderedList => new List<string>
        {
            FeatureValueNameImpulseNoiseReductionOff,
            FeatureValueNameImpulseNoiseReductionMild,
            FeatureValueNameImpulseNoiseReductionModerate,
            FeatureValueNameImpulseNoiseReductionStrong
        };

        public static IReadOnlyList<string> FeatureValueNamesFocusModeOrderedList => new List<string>
        {
            FeatureValueNameFocusModeAuto,
            FeatureValueNameFocusModeNarrow,
            FeatureValueNameFocusModeWide
        };

        public static IReadOnlyList<string> FeatureValueNamesAgciTimeConstantOrderedList => new List<string>
        {
            FeatureValueAgciTimeConstantSlow,
            FeatureValueAgciTimeConstantSyllabic,
            FeatureValueAgciTimeConstantFast,
            FeatureValueAgciTimeConstantModerate
        };
        public static IReadOnlyList<string> FeatureValueNamesExpansionOrderedList => new List<string>
        {
            FeatureValueExpansionOff,
            FeatureValueExpansionMild,
            FeatureValueExpansionMedium,
            FeatureValueExpansionModerate,
            FeatureValueExpansionStrong,
            FeatureValueExpansionTelecoilMild,
            FeatureValueExpansionTelecoilMedium,
            FeatureValueExpansionTelecoilModerate
        };

        
        public static IReadOnlyList<string> FeatureNamesTinnitusManager => new List<string>
        {
            FeatureNameLowpassCutoffFrequency,
            FeatureNameHighpassCutoffFrequency,
            FeatureNameAmplitudeModulation,
            FeatureNameNatucyveZos,
            FeatureNameNatucyveZosUnified
        };
        public static IReadOnlyList<string> FeatureNamesLowLevelTinnitusManager => new List<string>
        {
            FeatureNameLowpassCutoffFrequency,
            FeatureNameHighpassCutoffFrequency,
            FeatureNameAmplitudeModulation,
            FeatureNameNatucyveZos
        };
        public static IReadOnlyList<string> FeatureNamesOTC => new List<string>
        {
            FeatureNameAgciTimeConstant,
            FeatureNameExpansion,
            FeatureNameFocusMode
        };
        public static IReadOnlyList<string> FeatureNamesHighLevelTinnitusManager => new List<string>
        {
            FeatureNameLowpassCutoffFrequency,
            FeatureNameHighpassCutoffFrequency,
            FeatureNameAmplitudeModulation,
            FeatureNameNatucyveZosUnified
        };
        /* 
         Required Tinnitus Manager features
         */
        public static IReadOnlyList<string> RequiredFeatureNamesForTinnitusManagerNoiseWithSoundVariation => new List<string>
        {
            FeatureNameLowpassCutoffFrequency,
            FeatureNameHighpassCutoffFrequency,
            FeatureNameAmplitudeModulation
        };
        public static IReadOnlyList<string> RequiredFeatureNamesForTinnitusManagerNatucyveZos => new List<string>
        {
            FeatureNameLowpassCutoffFrequency,
            FeatureNameHighpassCutoffFrequency,
            FeatureNameNatucyveZosUnified
        };
        /*
         Feature values
         */
        public static IReadOnlyList<string> FeatureValueNamesLowpassCutoffFrequencyOrderedList => new List<string>
        {
            FeatureValueNameLowpassCutoffFrequency2000Hz,
            FeatureValueNameLowpassCutoffFrequency3000Hz,
            FeatureValueNameLowpassCutoffFrequency4000Hz,
            FeatureValueNameLowpassCutoffFrequency5000Hz,
            FeatureValueNameLowpassCutoffFrequency6000Hz,
            FeatureValueNameLowpassCutoffFrequency8000Hz,
            FeatureValueNameLowpassCutoffFrequencyOff
        };
        public static IReadOnlyList<string> FeatureValueNamesHighpassCutoffFrequencyOrderedList => new List<string>
        {
            FeatureValueNameHighpassCutoffFrequencyOff,
            FeatureValueNameHighpassCutoffFrequency500Hz,
            FeatureValueNameHighpassCutoffFrequency750Hz,
            FeatureValueNameHighpassCutoffFrequency1000Hz,
            FeatureValueNameHighpassCutoffFrequency1500Hz,
            FeatureValueNameHighpassCutoffFrequency2000Hz
        };
        public static IReadOnlyList<string> FeatureValueNamesAmplitudeModulationOrderedList => new List<string>
        {
            FeatureValueNameAmplitudeModulationOff,
            FeatureValueNameAmplitudeModulationMild,
            FeatureValueNameAmplitudeModulationModerate,
            FeatureValueNameAmplitudeModulationStrong
        };
        public static IReadOnlyList<string> FeatureValueNamesNatucyveZosUnifiedOrderedList => new List<string>
        {
            FeatureValueNameNatucyveZosUnifiedOff,
            FeatureValueNameNatucyveZosUnifiedBeachWavesOnRock,
            FeatureValueNameNatucyveZosUnifiedBrook,
            FeatureValueNameNatucyveZosUnifiedIdyllicBeach,
            FeatureValueNameNatucyveZosUnifiedOceanSurf,
            FeatureValueNameNatucyveZosUnifiedOceanWaves,
            FeatureValueNameNatucyveZosUnifiedOceanWavesOnShore
        };

        public static string DeriveNatucyveZosFeatureValueNameFromNatucyveZosUnifiedFeatureValueName(string natucyveZosUnifiedFeatureValueName, HearingInstrumentSide side)
        {
            if (natucyveZosUnifiedFeatureValueName == FeatureValueNameNatucyveZosUnifiedOff)
                return FeatureValueNameNatucyveZosOff;
            if (natucyveZosUnifiedFeatureValueName == FeatureValueNameNatucyveZosUnifiedBeachWavesOnRock)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNatucyveZosBeachWavesOnRockRight : FeatureValueNameNatucyveZosBeachWavesOnRockLeft;
            if (natucyveZosUnifiedFeatureValueName == FeatureValueNameNatucyveZosUnifiedBrook)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNatucyveZosBrookRight : FeatureValueNameNatucyveZosBrookLeft;
            if (natucyveZosUnifiedFeatureValueName == FeatureValueNameNatucyveZosUnifiedIdyllicBeach)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNatucyveZosIdyllicBeachRight : FeatureValueNameNatucyveZosIdyllicBeachLeft;
            if (natucyveZosUnifiedFeatureValueName == FeatureValueNameNatucyveZosUnifiedOceanSurf)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNatucyveZosOceanSurfRight : FeatureValueNameNatucyveZosOceanSurfLeft;
            if (natucyveZosUnifiedFeatureValueName == FeatureValueNameNatucyveZosUnifiedOceanWaves)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNatucyveZosOceanWavesRight : FeatureValueNameNatucyveZosOceanWavesLeft;
            if (natucyveZosUnifiedFeatureValueName == FeatureValueNameNatucyveZosUnifiedOceanWavesOnShore)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNatucyveZosOceanWavesOnShoreRight : FeatureValueNameNatucyveZosOceanWavesOnShoreLeft;

            return null;
        }

        public static string DeriveNatucyveZosUnifiedFeatureValueNameFromNatucyveZosFeatureValueName(string natucyveZosFeatureValueName)
        {
            if (natucyveZosFeatureValueName == FeatureValueNameNatucyveZosOff)
                return FeatureValueNameNatucyveZosUnifiedOff;
            if (natucyveZosFeatureValueName == FeatureValueNameNatucyveZosBeachWavesOnRockLeft || natucyveZosFeatureValueName == FeatureValueNameNatucyveZosBeachWavesOnRockRight)
                return FeatureValueNameNatucyveZosUnifiedBeachWavesOnRock;
            if (natucyveZosFeatureValueName == FeatureValueNameNatucyveZosBrookLeft || natucyveZosFeatureValueName == FeatureValueNameNatucyveZosBrookRight)
                return FeatureValueNameNatucyveZosUnifiedBrook;
            if (natucyveZosFeatureValueName == FeatureValueNameNatucyveZosIdyllicBeachLeft || natucyveZosFeatureValueName == FeatureValueNameNatucyveZosIdyllicBeachRight)
                return FeatureValueNameNatucyveZosUnifiedIdyllicBeach;
            if (natucyveZosFeatureValueName == FeatureValueNameNatucyveZosOceanSurfLeft || natucyveZosFeatureValueName == FeatureValueNameNatucyveZosOceanSurfRight)
                return FeatureValueNameNatucyveZosUnifiedOceanSurf;
            if (natucyveZosFeatureValueName == FeatureValueNameNatucyveZosOceanWavesLeft || natucyveZosFeatureValueName == FeatureValueNameNatucyveZosOceanWavesRight)
                return FeatureValueNameNatucyveZosUnifiedOceanWaves;
            if (natucyveZosFeatureValueName == FeatureValueNameNatucyveZosOceanWavesOnShoreLeft || natucyveZosFeatureValueName == FeatureValueNameNatucyveZosOceanWavesOnShoreRight)
                return FeatureValueNameNatucyveZosUnifiedOceanWavesOnShore;

            return null;
        }
    }
}
