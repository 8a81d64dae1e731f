/*
 * Serves feature lookups from three fixed tables of "feature|value|command id" entries, one per
 * platform family, which are parsed into static lists when the type is first used. A caller first
 * runs PerformQueryForPlatform, which selects one table into featureDatabaseQueryResult. The name,
 * descriptor and command id lookups then search that selection linearly. CleanupQueryResult drops
 * the selection, after which the lookups that check for it throw InvalidOperationException until
 * the next query. FeatureDatabaseUtility separately turns unified environment ids into P5 or Dooku
 * program environment ids, keeping unlisted ids as they are and removing duplicates in its list
 * forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.App.HI;
using Persistence;

namespace Model
{
    public class FeatureDatabaseSession
    {
        /// <summary>
        /// Null before the first query and after CleanupQueryResult. Otherwise it refers to one of
        /// the shared static tables itself, not a copy, or to an empty list when no environment ids
        /// were given.
        /// </summary>
        private List<Feature> featureDatabaseQueryResult;

        /// <summary>
        /// Filled once by the static constructor from the string arrays below; the shown session
        /// code only reads them.
        /// </summary>
        private static readonly List<Feature> P5P6 = new List<Feature>();
        private static readonly List<Feature> Dooku = new List<Feature>();
        private static readonly List<Feature> M1 = new List<Feature>();

        /// <summary>
        /// Each entry is feature name, value name and command id separated by '|'. The P5P6 ids are
        /// unique and ascending with gaps (4 to 7, 12 to 15, 24 to 36, 40 to 68), giving 50 entries
        /// in all.
        /// </summary>
        private static readonly string[] P5P6Features =
        {
            "Directionality.BandsplitLevel|High|4",
            "Directionality.BandsplitLevel|Medium|5",
            "Directionality.BandsplitLevel|Mild|6",
            "Directionality.BandsplitLevel|Low|7",
            "Directionality.BeamwidthLevel|ABWA Narrow|12",
            "Directionality.BeamwidthLevel|ABWA Medium|13",
            "Directionality.BeamwidthLevel|ABWA Wide|14",
            "Directionality.BeamwidthLevel|ABWA Dynamic|15",
            "Pnr.Mode|Disable|24",
            "Pnr.Mode|Off - PerEnvironment|25",
            "Pnr.Mode|Off|26",
            "Pnr.Mode|Very Mild|27",
            "Pnr.Mode|Mild|28",
            "Pnr.Mode|Moderate|29",
            "Pnr.Mode|Medium|30",
            "Pnr.Mode|Strong|31",
            "Pnr.Mode|Very Strong|32",
            "Tsg.AmplitudeModulationAttenuation|Off|33",
            "Tsg.AmplitudeModulationAttenuation|Mild|34",
            "Tsg.AmplitudeModulationAttenuation|Moderate|35",
            "Tsg.AmplitudeModulationAttenuation|Strong|36",
            "Tsg.HighpassCutoffFrequency|Off|40",
            "Tsg.HighpassCutoffFrequency|500Hz|41",
            "Tsg.HighpassCutoffFrequency|750Hz|42",
            "Tsg.HighpassCutoffFrequency|1000Hz|43",
            "Tsg.HighpassCutoffFrequency|1500Hz|44",
            "Tsg.HighpassCutoffFrequency|2000Hz|45",
            "Tsg.LowpassCutoffFrequency|Off|46",
            "Tsg.LowpassCutoffFrequency|2000Hz|47",
            "Tsg.LowpassCutoffFrequency|3000Hz|48",
            "Tsg.LowpassCutoffFrequency|4000Hz|49",
            "Tsg.LowpassCutoffFrequency|5000Hz|50",
            "Tsg.LowpassCutoffFrequency|6000Hz|51",
            "Tsg.NaturalSound|Off|52",
            "Tsg.NaturalSound|Beach waves on rock-Left|53",
            "Tsg.NaturalSound|Brook-Left|54",
            "Tsg.NaturalSound|Idyllic beach-Left|55",
            "Tsg.NaturalSound|Ocean surf-Left|56",
            "Tsg.NaturalSound|Ocean waves-Left|57",
            "Tsg.NaturalSound|Ocean waves on shore-Left|58",
            "Tsg.NaturalSound|Beach waves on rock-Right|59",
            "Tsg.NaturalSound|Brook-Right|60",
            "Tsg.NaturalSound|Idyllic beach-Right|61",
            "Tsg.NaturalSound|Ocean surf-Right|62",
            "Tsg.NaturalSound|Ocean waves-Right|63",
            "Tsg.NaturalSound|Ocean waves on shore-Right|64",
            "WindNoiseReduction|Off|65",
            "WindNoiseReduction|Mild|66",
            "WindNoiseReduction|Medium|67",
            "WindNoiseReduction|Strong|68"
        };

        /// <summary>
        /// Dooku ids run without gaps from 0 to 54, 55 entries, with the same numbering as the
        /// index list in ConvertProgramEnvironmentIdFromUnifiedToDooku. Some value names differ
        /// from P5P6, for example PerEnvironment here versus Off - PerEnvironment there.
        /// </summary>
        private static readonly string[] DookuFeatures =
        {
            "Directionality.BandsplitLevel|High|0",
            "Directionality.BandsplitLevel|Medium|1",
            "Directionality.BandsplitLevel|Mild|2",
            "Directionality.BandsplitLevel|Low|3",
            "Directionality.BeamwidthLevel|ABWA Narrow|4",
            "Directionality.BeamwidthLevel|ABWA Medium|5",
            "Directionality.BeamwidthLevel|ABWA Wide|6",
            "Directionality.BeamwidthLevel|ABWA Dynamic|7",
            "ImpulseNoiseReductionModeRecipe|Off|8",
            "ImpulseNoiseReductionModeRecipe|Mild|9",
            "ImpulseNoiseReductionModeRecipe|Moderate|10",
            "ImpulseNoiseReductionModeRecipe|Strong|11",
            "Pnr.Mode|Off|12",
            "Pnr.Mode|Very Mild|13",
            "Pnr.Mode|Mild|14",
            "Pnr.Mode|Moderate|15",
            "Pnr.Mode|Medium|16",
            "Pnr.Mode|Strong|17",
            "Pnr.Mode|Very Strong|18",
            "Pnr.Mode|Disable|19",
            "Pnr.Mode|PerEnvironment|20",
            "Tsg.AmplitudeModulationAttenuation|Off|21",
            "Tsg.AmplitudeModulationAttenuation|Mild|22",
            "Tsg.AmplitudeModulationAttenuation|Moderate|23",
            "Tsg.AmplitudeModulationAttenuation|Strong|24",
            "Tsg.HighpassCutoffFrequency|Off|25",
            "Tsg.HighpassCutoffFrequency|500Hz|26",
            "Tsg.HighpassCutoffFrequency|750Hz|27",
            "Tsg.HighpassCutoffFrequency|1000Hz|28",
            "Tsg.HighpassCutoffFrequency|1500Hz|29",
            "Tsg.HighpassCutoffFrequency|2000Hz|30",
            "Tsg.LowpassCutoffFrequency|Off|31",
            "Tsg.LowpassCutoffFrequency|2000Hz|32",
            "Tsg.LowpassCutoffFrequency|3000Hz|33",
            "Tsg.LowpassCutoffFrequency|4000Hz|34",
            "Tsg.LowpassCutoffFrequency|5000Hz|35",
            "Tsg.LowpassCutoffFrequency|6000Hz|36",
            "Tsg.LowpassCutoffFrequency|8000Hz|37",
            "Tsg.NaturalSound|Off|38",
            "Tsg.NaturalSound|Beach waves on rock-Left|39",
            "Tsg.NaturalSound|Brook-Left|40",
            "Tsg.NaturalSound|Idyllic beach-Left|41",
            "Tsg.NaturalSound|Ocean surf-Left|42",
            "Tsg.NaturalSound|Ocean waves-Left|43",
            "Tsg.NaturalSound|Ocean waves on shore-Left|44",
            "Tsg.NaturalSound|Beach waves on rock-Right|45",
            "Tsg.NaturalSound|Brook-Right|46",
            "Tsg.NaturalSound|Idyllic beach-Right|47",
            "Tsg.NaturalSound|Ocean surf-Right|48",
            "Tsg.NaturalSound|Ocean waves-Right|49",
            "Tsg.NaturalSound|Ocean waves on shore-Right|50",
            "WindNoiseReduction|Off|51",
            "WindNoiseReduction|Mild|52",
            "WindNoiseReduction|Medium|53",
            "WindNoiseReduction|Strong|54"
        };

        /// <summary>
        /// M1 ids run from 0 to 27, 28 entries. It is the only table with the Agci, AutoSteering
        /// and Expansion features, and it has no Directionality, Tsg or WindNoiseReduction entries.
        /// </summary>
        private static readonly string[] M1Features =
        {
            "AgciTimeConstantMode|Slow|0",
            "AgciTimeConstantMode|Syllabic|1",
            "AgciTimeConstantMode|Fast|2",
            "AgciTimeConstantMode|Moderate|3",
            "AutoSteeringBass5Mode|Automatic|4",
            "AutoSteeringBass5Mode|Narrow|5",
            "AutoSteeringBass5Mode|Wide|6",
            "Expansion|Off|7",
            "Expansion|Mild|8",
            "Expansion|Medium|9",
            "Expansion|Moderate|10",
            "Expansion|Strong|11",
            "Expansion|TelecoilMild|12",
            "Expansion|TelecoilMedium|13",
            "Expansion|TelecoilModerate|14",
            "ImpulseNoiseReductionModeRecipe|Off|15",
            "ImpulseNoiseReductionModeRecipe|Mild|16",
            "ImpulseNoiseReductionModeRecipe|Moderate|17",
            "ImpulseNoiseReductionModeRecipe|Strong|18",
            "Pnr.Mode|Off|19",
            "Pnr.Mode|Very Mild|20",
            "Pnr.Mode|Mild|21",
            "Pnr.Mode|Moderate|22",
            "Pnr.Mode|Medium|23",
            "Pnr.Mode|Strong|24",
            "Pnr.Mode|Very Strong|25",
            "Pnr.Mode|Disable|26",
            "Pnr.Mode|PerEnvironment|27"
        };

        /// <summary>
        /// Splits each entry on '|' and parses the third part as an int, passing a constant 1 as
        /// the fourth Feature argument. A value name containing '|' or a non-numeric id would break
        /// the parse, and an exception here surfaces as a TypeInitializationException on first use
        /// of the class.
        /// </summary>
        static FeatureDatabaseSession()
        {
            foreach (var programFeature in P5P6Features)
            {
                var split = programFeature.Split('|');
                P5P6.Add(new Feature(split[0], split[1], int.Parse(split[2]), 1));
            }

            foreach (var programFeature in DookuFeatures)
            {
                var split = programFeature.Split('|');
                Dooku.Add(new Feature(split[0], split[1], int.Parse(split[2]), 1));
            }

            foreach (var programFeature in M1Features)
            {
                var split = programFeature.Split('|');
                M1.Add(new Feature(split[0], split[1], int.Parse(split[2]), 1));
            }
        }

        /// <summary>
        /// Always replaces the previous selection, so it also revives a session after
        /// CleanupQueryResult. The environment ids are only checked for being present; their values
        /// play no part in choosing the table.
        /// </summary>
        public int PerformQueryForPlatform(
            ProductInformationPlatform platform,
            ProductInformationFormFactor formFactor,
            List<uint> unifiedEnvironmentIdsParam)
        {
            // Reset before the input check so that even a call with no environment ids leaves a
            // non-null selection. Later lookups then return null, an empty list or
            // StandardFeatureDisabled instead of throwing.
            featureDatabaseQueryResult = new List<Feature>();

            if (unifiedEnvironmentIdsParam == null || unifiedEnvironmentIdsParam.Count == 0)
            {
                return 0;
            }

            // The OTC test runs first, so an OTC device at M1 or above gets the M1 table even if
            // it also passes the Dooku test. Both >= comparisons depend on the declared numeric
            // order of ProductInformationPlatform. Example: a non-OTC device at Dooku or above
            // gets 55 entries, and anything below Dooku gets the 50 P5P6 entries.
            featureDatabaseQueryResult = formFactor == ProductInformationFormFactor.OTC && platform >= ProductInformationPlatform.M1
                       ? M1
                       : platform >= ProductInformationPlatform.DOOKU
                       ? Dooku
                       : P5P6;

            // Returns 50, 55 or 28 depending on the table chosen, since the empty case has already
            // returned 0.
            return featureDatabaseQueryResult.Count;
        }

        /// <summary>
        /// Returns the feature name of the first entry whose id equals commandId, or null if none
        /// matches; ids are unique per table, so at most one can match. Example: commandId 14 gives
        /// Pnr.Mode on the Dooku table but Directionality.BeamwidthLevel on P5P6.
        /// </summary>
        public string GetFeatureNameForFeatureValueCommandId(ProductInformationPlatform platform, byte commandId, uint unifiedEnvironmentIdParam)
        {
            // Null means that no query has run yet or that CleanupQueryResult was called.
            if (featureDatabaseQueryResult == null)
            {
                throw new InvalidOperationException();
            }

            foreach (var cmd in featureDatabaseQueryResult)
            {
                if (cmd.id == commandId)
                {
                    return cmd.name;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every value of featureName in table order as descriptors, casting each id to
        /// byte; all ids fit, the largest being 68. An unknown name yields an empty list. Example:
        /// WindNoiseReduction on Dooku gives Off 51, Mild 52, Medium 53 and Strong 54.
        /// </summary>
        public List<FeatureValueDescriptor> GetFeatureValueDescriptorsForFeature(ProductInformationPlatform platform, string featureName, uint unifiedEnvironmentIdParam)
        {
            var result = new List<FeatureValueDescriptor>();

            foreach (var f in featureDatabaseQueryResult)
            {
                if (f.name == featureName)
                {
                    result.Add(new FeatureValueDescriptor(f.value, (byte)f.id));
                }
            }

            return result;
        }

        /// <summary>
        /// Needs an exact, case-sensitive match on both the feature name and the value name.
        /// Example: Pnr.Mode with Off - PerEnvironment gives 25 on P5P6. On Dooku that value name
        /// is absent, so the method returns StandardFeatureDisabled, while Dooku's PerEnvironment
        /// gives 20.
        /// </summary>
        public byte GetFeatureValueCommandIdForFeatureName(ProductInformationPlatform platform, string featureName, string featureValueName, uint unifiedEnvironmentIdParam)
        {
            if (featureDatabaseQueryResult == null)
            {
                throw new InvalidOperationException();
            }

            foreach (var cmd in featureDatabaseQueryResult)
            {
                if (cmd.name == featureName && cmd.value == featureValueName)
                {
                    return (byte)cmd.id;
                }
            }

            // A missing pair is signalled with StandardFeatureDisabled (0xFF), the same value
            // StandardFeatures uses to mark a disabled slot. No table id comes near 0xFF, so the
            // sentinel cannot be mistaken for a real entry.
            return StandardFeatures.StandardFeatureDisabled;
        }

        /// <summary>
        /// Throws InvalidOperationException when there is nothing to clean, so a second call
        /// without a query in between fails. Clearing only drops the reference and leaves the
        /// shared static tables intact.
        /// </summary>
        public void CleanupQueryResult()
        {
            if (featureDatabaseQueryResult == null)
            {
                throw new InvalidOperationException();
            }

            featureDatabaseQueryResult = null;
        }
    }

    /// <summary>
    /// Stateless conversions from unified environment ids to platform program environment ids;
    /// nothing here depends on FeatureDatabaseSession state.
    /// </summary>
    public static class FeatureDatabaseUtility
    {
        /// <summary>
        /// Starts from the input and overwrites it only for the listed ids, so an unlisted id such
        /// as 10 comes back unchanged. Several inputs collapse to one output: 2, 12 and 52 all give
        /// 0x00000002, and 5, 100, 110 and 111 all give 0x00000020.
        /// </summary>
        public static uint ConvertProgramEnvironmentIdFromUnifiedToP5CyveZo(uint unifiedEnvironmentId)
        {
            var programEnvironmentId = unifiedEnvironmentId; // The solution adopted is to re-use the same id

            switch (unifiedEnvironmentId)
            {
                case 1: // ANY
                    programEnvironmentId = 0x00000001;
                    break;
                case 2: // QUIET
                    programEnvironmentId = 0x00000002;
                    break;
                case 3: // SPEECH_IN_NOISE
                    programEnvironmentId = 0x00000004;
                    break;
                case 4: // LOUD
                    programEnvironmentId = 0x00080000;
                    break;
                case 5: // MUSIC (Music Relax)
                    programEnvironmentId = 0x00000020;
                    break;
                case 6: // WIND (Wind Noise)
                    programEnvironmentId = 0x00000100;
                    break;
                case 7: // SPEECH_FOCUS (Speech in Focus)
                    programEnvironmentId = 0x00000080;
                    break;
                case 8: // TELECOIL (Telecoil)
                    programEnvironmentId = 0x00000800;
                    break;
                case 9: // STREAMING (Direct Streaming)
                    programEnvironmentId = 0x00000400;
                    break;
                case 12: // NOT_IN_USE (Optimized for Milano)
                    programEnvironmentId = 0x00000002;
                    break;
                case 50: // OFFICE (Voice in Noise)
                    programEnvironmentId = 0x00000008;
                    break;
                case 51: // MULTIPARTY_CONVERSATION (Voice in Quiet)
                    programEnvironmentId = 0x00000010;
                    break;
                case 52: // NEW_COMFORT (Comfortable Listening) - Default on Milano. Mapped to 2 for OTC
                    programEnvironmentId = 0x00000002;
                    break;
                case 100: // CAFE (Restaurant)
                    programEnvironmentId = 0x00000020;
                    break;
                case 110: // SUBURBAN_STREET (Traffic Noise)
                case 111: // AIRPLANE Takeoff (Airport)
                    programEnvironmentId = 0x00000020;
                    break;
            }

            return programEnvironmentId;
        }

        /// <summary>
        /// A null input gives an empty list. Duplicates are removed after conversion, so inputs
        /// that collapse to one id appear once. Example: [2, 52, 100, 5] converts to [0x2, 0x2,
        /// 0x20, 0x20] and comes back as two ids.
        /// </summary>
        public static List<uint> ConvertProgramEnvironmentIdsFromUnifiedToP5CyveZo(List<uint> unifiedEnvironmentIds)
        {
            var resultUnfiltered = new List<uint>();

            if (unifiedEnvironmentIds != null)
            {
                foreach (var unifiedEnvironmentId in unifiedEnvironmentIds)
                {
                    resultUnfiltered.Add(ConvertProgramEnvironmentIdFromUnifiedToP5CyveZo(unifiedEnvironmentId));
                }
            }

            return resultUnfiltered.Distinct().ToList();
        }

        /// <summary>
        /// Only 50, 51, 52, 100, 110 and 111 are rewritten; every other id passes through
        /// unchanged. The rewritten values are small enough to collide with ids that pass through:
        /// 3 and 50 both yield 3, and 4 and 51 both yield 4.
        /// </summary>
        public static uint ConvertProgramEnvironmentIdFromUnifiedToDooku(uint unifiedEnvironmentId)
        {
            var programEnvironmentId = unifiedEnvironmentId; // The solution adopted is to re-use the same id

            switch (unifiedEnvironmentId)
            {
                // Standard indexes for Dooku
                //
                //    0	HighBand
                //    1	MidBand
                //    2	MildBand
                //    3	LowBand
                //    4	NarrowAngle
                //    5	MediumAngle
                //    6	WideAngle
                //    7	FlexAngleOmni
                //    8	IllgOffPnrOff
                //    9	IllgOffPnrMild
                //    10	IllgOffPnrModerate
                //    11	IllgOffPnrStrong
                //    12	PnrOff
                //    13	PnrVeryMild
                //    14	PnrMild
                //    15	PnrModerate
                //    16	PnrMedium
                //    17	PnrStrong
                //    18	PnrVeryStrong
                //    19	PnrDisable
                //    20	PnrPerEnvironment
                //    21	TsgAmplitudeModulationOff
                //    22	TsgAmplitudeModulationMild
                //    23	TsgAmplitudeModulationModerate
                //    24	TsgAmplitudeModulationStrong
                //    25	TsgHighpassCutoffOff
                //    26	TsgHighpassCutoff500Hz
                //    27	TsgHighpassCutoff750Hz
                //    28	TsgHighpassCutoff1000Hz
                //    29	TsgHighpassCutoff1500Hz
                //    30	TsgHighpassCutoff2000Hz
                //    31	TsgLowpassCutoffOff
                //    32	TsgLowpassCutoff2000Hz
                //    33	TsgLowpassCutoff3000Hz
                //    34	TsgLowpassCutoff4000Hz
                //    35	TsgLowpassCutoff5000Hz
                //    36	TsgLowpassCutoff6000Hz
                //    37	TsgLowpassCutoff8000Hz
                //    38	TsgSoundscapeOff
                //    39	TsgSoundscapeWindOutdoorLeft
                //    40	TsgSoundscapeForestLeft
                //    41	TsgSoundscapeCalmWaterLeft
                //    42	TsgSoundscapeSurfLeft
                //    43	TsgSoundscapeWaveLeft
                //    44	TsgSoundscapeSurfShoreLeft
                //    45	TsgSoundscapeWindOutdoorRight
                //    46	TsgSoundscapeForestRight
                //    47	TsgSoundscapeCalmWaterRight
                //    48	TsgSoundscapeSurfRight
                //    49	TsgSoundscapeWaveRight
                //    50	TsgSoundscapeSurfShoreRight
                //    51	RiffWindReductionOff
                //    52	RiffWindReductionMild
                //    53	RiffWindReductionMedium
                //    54	RiffWindReductionStrong

                case 50: // OFFICE (Voice in Noise)
                    programEnvironmentId = 3;
                    break;
                case 51: // MULTIPARTY_CONVERSATION (Voice in Quiet)
                    programEnvironmentId = 4;
                    break;
                case 52: // NEW_COMFORT (Comfortable Listening) - Default on Milano
                    programEnvironmentId = 12;
                    break;
                case 100: // CAFE (Restaurant)
                    programEnvironmentId = 5;
                    break;
                case 110: // SUBURBAN_STREET (Traffic Noise)
                case 111: // AIRPLANE Takeoff (Airport)
                    programEnvironmentId = 10;
                    break;

                // Keep 1-9 as per given by the cloud
            }

            return programEnvironmentId;
        }

        /// <summary>
        /// Works like the P5 list version: null gives an empty list and Distinct merges collisions.
        /// Example: [3, 50, 110] becomes [3, 3, 10] and then two ids.
        /// </summary>
        public static List<uint> ConvertProgramEnvironmentIdsFromUnifiedToDooku(List<uint> unifiedEnvironmentIds)
        {
            var resultUnfiltered = new List<uint>();

            if (unifiedEnvironmentIds != null)
            {
                foreach (var unifiedEnvironmentId in unifiedEnvironmentIds)
                {
                    resultUnfiltered.Add(ConvertProgramEnvironmentIdFromUnifiedToDooku(unifiedEnvironmentId));
                }
            }

            return resultUnfiltered.Distinct().ToList();
        }
    }
}
