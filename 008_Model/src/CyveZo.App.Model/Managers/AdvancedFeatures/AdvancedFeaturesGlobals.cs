/*
 * Defines fixed string keys for adjustable hearing features and for the named values each feature
 * can take, plus lists that group those names. Some lists group feature names by module or level;
 * others give a feature's value names in a fixed order. Every list property is an expression body
 * that builds a new List on each read, so a caller's copy can be changed without touching any
 * other caller's copy. Two methods at the end convert natural-sound value names between a
 * side-specific form, ending in "-Left" or "-Right", and a side-free unified form.
 */
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// All members are compile-time constants or computed lists, so the class holds no state. C#
    /// copies const values into each referencing assembly at build time, so changing a string here
    /// only reaches code built against the new value.
    /// </summary>
    public static class AdvancedFeaturesGlobals
    {
        /// <summary>
        /// Feature-name keys. Some carry a dotted prefix such as "Directionality." or "Tsg.", and
        /// others are bare words. Each must match its string exactly, because the lists and methods
        /// below compare strings only by plain equality.
        /// </summary>
        public const string FeatureNamePNR = "Pnr.Mode";

        public const string FeatureNameBeamwidthLevel = "Directionality.BeamwidthLevel";

        public const string FeatureNameBandsplitLevel = "Directionality.BandsplitLevel";

        public const string FeatureNameSpeechFocus = "Speech.Focus";

        public const string FeatureNameWindNoiseReduction = "WindNoiseReduction";

        /// <summary>
        /// The key string differs from the member name, ending in "ModeRecipe". Code that uses the
        /// constant picks up that exact text.
        /// </summary>
        public const string FeatureNameImpulseNoiseReduction = "ImpulseNoiseReductionModeRecipe";

        public const string FeatureNameFocusMode = "AutoSteeringBass5Mode";

        public const string FeatureNameAgciTimeConstant = "AgciTimeConstantMode";

        public const string FeatureNameExpansion = "Expansion";


        /// <summary>
        /// PNR value names. "Disable", "Off - PerEnvironment" and "PerEnvironment" are declared but
        /// left out of FeatureValueNamesPNROrderedList, so that list never yields them.
        /// </summary>
        public const string FeatureValueNamePNRDisable = "Disable";

        public const string FeatureValueNamePNROffPerEnvironment = "Off - PerEnvironment";

        public const string FeatureValueNamePNROff = "Off";

        public const string FeatureValueNamePNRVeryMild = "Very Mild";

        public const string FeatureValueNamePNRMild = "Mild";

        public const string FeatureValueNamePNRModerate = "Moderate";

        /// <summary>
        /// Both "Moderate" and "Medium" exist for PNR, and the ordered list puts Moderate before
        /// Medium.
        /// </summary>
        public const string FeatureValueNamePNRMedium = "Medium";

        public const string FeatureValueNamePNRStrong = "Strong";

        public const string FeatureValueNamePNRVeryStrong = "Very Strong";

        public const string FeatureValueNamePNRPerEnvironment = "PerEnvironment";

        /// <summary>
        /// Beamwidth values share an "ABWA " prefix. "ABWA Dynamic" is not part of
        /// FeatureValueNamesBeamwidthLevelOrderedList.
        /// </summary>
        public const string FeatureValueNameBeamwidthLevelDynamic = "ABWA Dynamic";

        public const string FeatureValueNameBeamwidthLevelWide = "ABWA Wide";

        public const string FeatureValueNameBeamwidthLevelMedium = "ABWA Medium";

        public const string FeatureValueNameBeamwidthLevelNarrow = "ABWA Narrow";

        public const string FeatureValueNameBandsplitLevelHigh = "High";

        /// <summary>
        /// The same text, for example "Medium", is reused as a value name by several features. A
        /// value name alone therefore does not identify its feature and has to be paired with a
        /// feature name.
        /// </summary>
        public const string FeatureValueNameBandsplitLevelMedium = "Medium";

        public const string FeatureValueNameBandsplitLevelMild = "Mild";

        public const string FeatureValueNameBandsplitLevelLow = "Low";

        /// <summary>
        /// Speech-focus values carry an "SF " prefix, so they do not collide with other features'
        /// "Medium" or "Narrow".
        /// </summary>
        public const string FeatureValueNameSpeechFocusAutomatic = "SF Automatic";

        public const string FeatureValueNameSpeechFocusWideLow = "SF Wide Low";

        public const string FeatureValueNameSpeechFocusWideMild = "SF Wide Mild";

        public const string FeatureValueNameSpeechFocusMedium = "SF Medium";

        public const string FeatureValueNameSpeechFocusNarrow = "SF Narrow";

        /// <summary>
        /// Wind-noise "Off" is declared, but FeatureValueNamesWindNoiseReductionOrderedList starts
        /// at Mild and leaves it out.
        /// </summary>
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

        /// <summary>
        /// The AGCi time-constant names are listed further down in this declaration order, with
        /// Moderate last after Fast.
        /// </summary>
        public const string FeatureValueAgciTimeConstantSlow = "Slow";

        public const string FeatureValueAgciTimeConstantSyllabic = "Syllabic";

        public const string FeatureValueAgciTimeConstantFast = "Fast";

        public const string FeatureValueAgciTimeConstantModerate = "Moderate";
        public const string FeatureValueExpansionOff = "Off";

        public const string FeatureValueExpansionMild = "Mild";

        public const string FeatureValueExpansionMedium = "Medium";

        public const string FeatureValueExpansionModerate = "Moderate";

        public const string FeatureValueExpansionStrong = "Strong";

        /// <summary>
        /// Telecoil variants of expansion are separate value names written without spaces. The
        /// expansion ordered list places them after Strong.
        /// </summary>
        public const string FeatureValueExpansionTelecoilMild = "TelecoilMild";

        public const string FeatureValueExpansionTelecoilMedium = "TelecoilMedium";

        public const string FeatureValueExpansionTelecoilModerate = "TelecoilModerate";

        /// <summary>
        /// "Tsg."-prefixed keys for the tinnitus features that the tinnitus-manager lists below
        /// group together.
        /// </summary>
        public const string FeatureNameLowpassCutoffFrequency = "Tsg.LowpassCutoffFrequency";

        public const string FeatureNameHighpassCutoffFrequency = "Tsg.HighpassCutoffFrequency";

        public const string FeatureNameAmplitudeModulation = "Tsg.AmplitudeModulationAttenuation";

        public const string FeatureNameNaturalSound = "Tsg.NaturalSound";

        /// <summary>
        /// The unified natural-sound key takes side-free values, while the plain NaturalSound key
        /// takes values with a "-Left" or "-Right" suffix. The two Derive methods convert between
        /// the two forms.
        /// </summary>
        public const string FeatureNameNaturalSoundUnified = "Tsg.NaturalSound.Unified";

        public const string FeatureValueNameLowpassCutoffFrequencyOff = "Off";

        /// <summary>
        /// The concatenation is a constant expression folded at compile time, giving "2000Hz" with
        /// no space between the number and the unit.
        /// </summary>
        public const string FeatureValueNameLowpassCutoffFrequency2000Hz = "2000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency3000Hz = "3000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency4000Hz = "4000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency5000Hz = "5000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency6000Hz = "6000" + "Hz";

        public const string FeatureValueNameLowpassCutoffFrequency8000Hz = "8000" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequencyOff = "Off";

        /// <summary>
        /// Highpass values follow the same "&lt;number&gt;Hz" form. "2000Hz" here is the same
        /// string as the lowpass 2000Hz value.
        /// </summary>
        public const string FeatureValueNameHighpassCutoffFrequency500Hz = "500" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequency750Hz = "750" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequency1000Hz = "1000" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequency1500Hz = "1500" + "Hz";

        public const string FeatureValueNameHighpassCutoffFrequency2000Hz = "2000" + "Hz";

        public const string FeatureValueNameAmplitudeModulationOff = "Off";

        public const string FeatureValueNameAmplitudeModulationMild = "Mild";

        public const string FeatureValueNameAmplitudeModulationModerate = "Moderate";

        public const string FeatureValueNameAmplitudeModulationStrong = "Strong";

        public const string FeatureValueNameNaturalSoundOff = "Off";

        /// <summary>
        /// Side-specific natural-sound values: each sound has a "-Left" and a "-Right" form. The
        /// Derive methods below recognise exactly these twelve strings plus "Off".
        /// </summary>
        public const string FeatureValueNameNaturalSoundBeachWavesOnRockLeft = "Beach waves on rock-Left";

        public const string FeatureValueNameNaturalSoundBrookLeft = "Brook-Left";

        public const string FeatureValueNameNaturalSoundIdyllicBeachLeft = "Idyllic beach-Left";

        public const string FeatureValueNameNaturalSoundOceanSurfLeft = "Ocean surf-Left";

        public const string FeatureValueNameNaturalSoundOceanWavesLeft = "Ocean waves-Left";

        public const string FeatureValueNameNaturalSoundOceanWavesOnShoreLeft = "Ocean waves on shore-Left";

        public const string FeatureValueNameNaturalSoundBeachWavesOnRockRight = "Beach waves on rock-Right";

        public const string FeatureValueNameNaturalSoundBrookRight = "Brook-Right";

        public const string FeatureValueNameNaturalSoundIdyllicBeachRight = "Idyllic beach-Right";

        public const string FeatureValueNameNaturalSoundOceanSurfRight = "Ocean surf-Right";

        public const string FeatureValueNameNaturalSoundOceanWavesRight = "Ocean waves-Right";

        public const string FeatureValueNameNaturalSoundOceanWavesOnShoreRight = "Ocean waves on shore-Right";

        public const string FeatureValueNameNaturalSoundUnifiedOff = "Off";

        /// <summary>
        /// Unified values are the side-specific names with the "-Left" or "-Right" suffix removed,
        /// for example "Brook-Left" and "Brook-Right" both correspond to "Brook".
        /// </summary>
        public const string FeatureValueNameNaturalSoundUnifiedBeachWavesOnRock = "Beach waves on rock";

        public const string FeatureValueNameNaturalSoundUnifiedBrook = "Brook";

        public const string FeatureValueNameNaturalSoundUnifiedIdyllicBeach = "Idyllic beach";

        public const string FeatureValueNameNaturalSoundUnifiedOceanSurf = "Ocean surf";

        public const string FeatureValueNameNaturalSoundUnifiedOceanWaves = "Ocean waves";

        public const string FeatureValueNameNaturalSoundUnifiedOceanWavesOnShore = "Ocean waves on shore";


        /// <summary>
        /// All six sound-enhancer feature keys. The low-level list below drops SpeechFocus, and the
        /// high-level list drops the beamwidth and bandsplit keys.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesSoundEnhancer => new List<string>
        {
            FeatureNamePNR,
            FeatureNameBeamwidthLevel,
            FeatureNameBandsplitLevel,
            FeatureNameSpeechFocus,
            FeatureNameWindNoiseReduction,
            FeatureNameImpulseNoiseReduction
        };

        /// <summary>
        /// Sound-enhancer keys without SpeechFocus: five names.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesLowLevelSoundEnhancer => new List<string>
        {
            FeatureNamePNR,
            FeatureNameBeamwidthLevel,
            FeatureNameBandsplitLevel,
            FeatureNameWindNoiseReduction,
            FeatureNameImpulseNoiseReduction
        };
        /// <summary>
        /// Sound-enhancer keys without the two Directionality keys: four names, with SpeechFocus
        /// kept.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesHighLevelSoundEnhancer => new List<string>
        {
            FeatureNamePNR,
            FeatureNameSpeechFocus,
            FeatureNameWindNoiseReduction,
            FeatureNameImpulseNoiseReduction
        };
        /// <summary>
        /// Seven PNR values from Off at index 0 to Very Strong at index 6, kept in the declaration
        /// order of the constants above.
        /// </summary>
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

        /// <summary>
        /// Beamwidth runs from Wide at index 0 to Narrow at index 2, and Dynamic is excluded.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesBeamwidthLevelOrderedList => new List<string>
        {
            FeatureValueNameBeamwidthLevelWide,
            FeatureValueNameBeamwidthLevelMedium,
            FeatureValueNameBeamwidthLevelNarrow
        };

        /// <summary>
        /// Bandsplit runs from High at index 0 down to Low at index 3.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesBandsplitLevelOrderedList => new List<string>
        {
            FeatureValueNameBandsplitLevelHigh,
            FeatureValueNameBandsplitLevelMedium,
            FeatureValueNameBandsplitLevelMild,
            FeatureValueNameBandsplitLevelLow
        };

        /// <summary>
        /// Automatic comes first at index 0, followed by the fixed settings from Wide Low to
        /// Narrow.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesSpeechFocusOrderedList => new List<string>
        {
            FeatureValueNameSpeechFocusAutomatic,
            FeatureValueNameSpeechFocusWideLow,
            FeatureValueNameSpeechFocusWideMild,
            FeatureValueNameSpeechFocusMedium,
            FeatureValueNameSpeechFocusNarrow
        };

        /// <summary>
        /// Only three entries, Mild, Medium and Strong, with no Off entry, unlike the impulse-noise
        /// list below.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesWindNoiseReductionOrderedList => new List<string>
        {
            FeatureValueNameWindNoiseReductionMild,
            FeatureValueNameWindNoiseReductionMedium,
            FeatureValueNameWindNoiseReductionStrong
        };

        /// <summary>
        /// Off sits at index 0, followed by Mild, Moderate and Strong.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesImpulseNoiseReductionOrderedList => new List<string>
        {
            FeatureValueNameImpulseNoiseReductionOff,
            FeatureValueNameImpulseNoiseReductionMild,
            FeatureValueNameImpulseNoiseReductionModerate,
            FeatureValueNameImpulseNoiseReductionStrong
        };

        /// <summary>
        /// The order is Auto, Narrow, Wide, which differs from the beamwidth list where Wide comes
        /// first.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesFocusModeOrderedList => new List<string>
        {
            FeatureValueNameFocusModeAuto,
            FeatureValueNameFocusModeNarrow,
            FeatureValueNameFocusModeWide
        };

        /// <summary>
        /// Four AGCi values in declaration order, ending with Moderate at index 3.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesAgciTimeConstantOrderedList => new List<string>
        {
            FeatureValueAgciTimeConstantSlow,
            FeatureValueAgciTimeConstantSyllabic,
            FeatureValueAgciTimeConstantFast,
            FeatureValueAgciTimeConstantModerate
        };
        /// <summary>
        /// Eight expansion values: Off, four strengths up to Strong, then the three Telecoil
        /// variants at indices 5 to 7.
        /// </summary>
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

        
        /// <summary>
        /// All five tinnitus keys, covering both the side-specific NaturalSound key and the unified
        /// one.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesTinnitusManager => new List<string>
        {
            FeatureNameLowpassCutoffFrequency,
            FeatureNameHighpassCutoffFrequency,
            FeatureNameAmplitudeModulation,
            FeatureNameNaturalSound,
            FeatureNameNaturalSoundUnified
        };
        /// <summary>
        /// The low-level tinnitus set uses the side-specific NaturalSound key.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesLowLevelTinnitusManager => new List<string>
        {
            FeatureNameLowpassCutoffFrequency,
            FeatureNameHighpassCutoffFrequency,
            FeatureNameAmplitudeModulation,
            FeatureNameNaturalSound
        };
        /// <summary>
        /// The three feature keys grouped under OTC: the AGCi time constant, expansion and focus
        /// mode.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesOTC => new List<string>
        {
            FeatureNameAgciTimeConstant,
            FeatureNameExpansion,
            FeatureNameFocusMode
        };
        /// <summary>
        /// The high-level tinnitus set uses the unified NaturalSound key instead of the
        /// side-specific one.
        /// </summary>
        public static IReadOnlyList<string> FeatureNamesHighLevelTinnitusManager => new List<string>
        {
            FeatureNameLowpassCutoffFrequency,
            FeatureNameHighpassCutoffFrequency,
            FeatureNameAmplitudeModulation,
            FeatureNameNaturalSoundUnified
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
        /// <summary>
        /// Both required sets share the two cutoff-frequency keys. The noise variant adds amplitude
        /// modulation, while this natural-sound variant adds the unified natural-sound key.
        /// </summary>
        public static IReadOnlyList<string> RequiredFeatureNamesForTinnitusManagerNaturalSound => new List<string>
        {
            FeatureNameLowpassCutoffFrequency,
            FeatureNameHighpassCutoffFrequency,
            FeatureNameNaturalSoundUnified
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
        /// <summary>
        /// Highpass puts Off at index 0, whereas the lowpass list above puts Off last at index 6
        /// after 8000Hz.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesHighpassCutoffFrequencyOrderedList => new List<string>
        {
            FeatureValueNameHighpassCutoffFrequencyOff,
            FeatureValueNameHighpassCutoffFrequency500Hz,
            FeatureValueNameHighpassCutoffFrequency750Hz,
            FeatureValueNameHighpassCutoffFrequency1000Hz,
            FeatureValueNameHighpassCutoffFrequency1500Hz,
            FeatureValueNameHighpassCutoffFrequency2000Hz
        };
        /// <summary>
        /// Off at index 0, followed by three strengths from Mild to Strong.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesAmplitudeModulationOrderedList => new List<string>
        {
            FeatureValueNameAmplitudeModulationOff,
            FeatureValueNameAmplitudeModulationMild,
            FeatureValueNameAmplitudeModulationModerate,
            FeatureValueNameAmplitudeModulationStrong
        };
        /// <summary>
        /// Off at index 0, followed by the six sounds in their declaration order. Every entry is
        /// accepted by DeriveNaturalSoundFeatureValueNameFromNaturalSoundUnifiedFeatureValueName.
        /// </summary>
        public static IReadOnlyList<string> FeatureValueNamesNaturalSoundUnifiedOrderedList => new List<string>
        {
            FeatureValueNameNaturalSoundUnifiedOff,
            FeatureValueNameNaturalSoundUnifiedBeachWavesOnRock,
            FeatureValueNameNaturalSoundUnifiedBrook,
            FeatureValueNameNaturalSoundUnifiedIdyllicBeach,
            FeatureValueNameNaturalSoundUnifiedOceanSurf,
            FeatureValueNameNaturalSoundUnifiedOceanWaves,
            FeatureValueNameNaturalSoundUnifiedOceanWavesOnShore
        };

        /// <summary>
        /// Turns a unified value into the side-specific value by checking each known name with
        /// ordinal string equality. For example, ("Brook", Left) gives "Brook-Left" and ("Brook",
        /// Right) gives "Brook-Right".
        /// </summary>
        public static string DeriveNaturalSoundFeatureValueNameFromNaturalSoundUnifiedFeatureValueName(string naturalSoundUnifiedFeatureValueName, HearingInstrumentSide side)
        {
            // "Off" has no side form, so the side argument is ignored for it.
            if (naturalSoundUnifiedFeatureValueName == FeatureValueNameNaturalSoundUnifiedOff)
                return FeatureValueNameNaturalSoundOff;
            // The test is side != Left, so every side value other than Left produces the "-Right"
            // name.
            if (naturalSoundUnifiedFeatureValueName == FeatureValueNameNaturalSoundUnifiedBeachWavesOnRock)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNaturalSoundBeachWavesOnRockRight : FeatureValueNameNaturalSoundBeachWavesOnRockLeft;
            if (naturalSoundUnifiedFeatureValueName == FeatureValueNameNaturalSoundUnifiedBrook)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNaturalSoundBrookRight : FeatureValueNameNaturalSoundBrookLeft;
            if (naturalSoundUnifiedFeatureValueName == FeatureValueNameNaturalSoundUnifiedIdyllicBeach)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNaturalSoundIdyllicBeachRight : FeatureValueNameNaturalSoundIdyllicBeachLeft;
            if (naturalSoundUnifiedFeatureValueName == FeatureValueNameNaturalSoundUnifiedOceanSurf)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNaturalSoundOceanSurfRight : FeatureValueNameNaturalSoundOceanSurfLeft;
            if (naturalSoundUnifiedFeatureValueName == FeatureValueNameNaturalSoundUnifiedOceanWaves)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNaturalSoundOceanWavesRight : FeatureValueNameNaturalSoundOceanWavesLeft;
            // Exact equality keeps "Ocean waves on shore" apart from "Ocean waves", even though
            // one name starts with the other.
            if (naturalSoundUnifiedFeatureValueName == FeatureValueNameNaturalSoundUnifiedOceanWavesOnShore)
                return side != HearingInstrumentSide.Left ? FeatureValueNameNaturalSoundOceanWavesOnShoreRight : FeatureValueNameNaturalSoundOceanWavesOnShoreLeft;

            // A null input, an unknown name or an already side-specific name reaches this point
            // and yields null, which callers have to handle.
            return null;
        }

        /// <summary>
        /// The inverse mapping: both side forms of a sound give the same unified name, so the side
        /// is lost. For example, "Ocean surf-Right" gives "Ocean surf", and passing that result
        /// back into the method above with a chosen side rebuilds a side-specific name.
        /// </summary>
        public static string DeriveNaturalSoundUnifiedFeatureValueNameFromNaturalSoundFeatureValueName(string naturalSoundFeatureValueName)
        {
            // Both "Off" constants hold the same text, so "Off" comes back unchanged.
            if (naturalSoundFeatureValueName == FeatureValueNameNaturalSoundOff)
                return FeatureValueNameNaturalSoundUnifiedOff;
            if (naturalSoundFeatureValueName == FeatureValueNameNaturalSoundBeachWavesOnRockLeft || naturalSoundFeatureValueName == FeatureValueNameNaturalSoundBeachWavesOnRockRight)
                return FeatureValueNameNaturalSoundUnifiedBeachWavesOnRock;
            if (naturalSoundFeatureValueName == FeatureValueNameNaturalSoundBrookLeft || naturalSoundFeatureValueName == FeatureValueNameNaturalSoundBrookRight)
                return FeatureValueNameNaturalSoundUnifiedBrook;
            if (naturalSoundFeatureValueName == FeatureValueNameNaturalSoundIdyllicBeachLeft || naturalSoundFeatureValueName == FeatureValueNameNaturalSoundIdyllicBeachRight)
                return FeatureValueNameNaturalSoundUnifiedIdyllicBeach;
            if (naturalSoundFeatureValueName == FeatureValueNameNaturalSoundOceanSurfLeft || naturalSoundFeatureValueName == FeatureValueNameNaturalSoundOceanSurfRight)
                return FeatureValueNameNaturalSoundUnifiedOceanSurf;
            // The checks compare whole strings, so "Ocean waves on shore-Left" does not match here
            // and falls through to the next branch.
            if (naturalSoundFeatureValueName == FeatureValueNameNaturalSoundOceanWavesLeft || naturalSoundFeatureValueName == FeatureValueNameNaturalSoundOceanWavesRight)
                return FeatureValueNameNaturalSoundUnifiedOceanWaves;
            if (naturalSoundFeatureValueName == FeatureValueNameNaturalSoundOceanWavesOnShoreLeft || naturalSoundFeatureValueName == FeatureValueNameNaturalSoundOceanWavesOnShoreRight)
                return FeatureValueNameNaturalSoundUnifiedOceanWavesOnShore;

            // An unknown value, null, or a unified name such as "Brook" passed by mistake returns
            // null.
            return null;
        }
    }
}
