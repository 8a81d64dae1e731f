/*
 * Defines access to named features: looking up their descriptors, and reading or setting their
 * default and current values either by value index or by value name. Events signal changes to
 * default or current values. Query methods report whether any feature is enabled or changed,
 * overall or within the sound enhancer or tinnitus manager groups. Reset methods restore those
 * features.
 */
namespace Model
{
    public interface IAdvancedFeatures
    {

        FeatureDescriptor GetFeatureDescriptorForFeatureWithName(string featureName);

        bool AnyEnabledFeatures();
        bool AnyEnabledSoundEnhancerFeatures();
        bool AnyEnabledHighLevelSoundEnhancerFeatures();
        bool TSGEnabled { get; }
        bool AnyEnabledTinnitusManagerFeatures();
        bool RequiredNoiseWithSoundVariationTinnitusManagerFeaturesEnabled();
        bool RequiredNaturalSoundTinnitusManagerFeaturesEnabled();
        bool AnyEnabledHighLevelTinnitusManagerFeatures();
        /// <summary>
        /// Combines two feature value names, beamwidth level and bandsplit level, into a single
        /// index.
        /// </summary>
        int DeriveIndexOfSpeechFocusFeatureValue(string beamwidthLevelFeatureValueName, string bandsplitLevelFeatureValueName);
        int DeriveIndexOfNaturalSoundUnifiedFeatureValue(string naturalSoundFeatureValueName);


        event DefaultFeatureValuesChanged DefaultFeatureValuesChanged;
        int GetIndexOfDefaultFeatureValueForFeatureWithName(string featureName);
        string GetDefaultFeatureValueNameForFeatureWithName(string featureName);

        event CurrentFeatureValuesChanged CurrentFeatureValuesChanged;
        int GetIndexOfCurrentFeatureValueForFeatureWithName(string featureName);
        string GetCurrentFeatureValueNameForFeatureWithName(string featureName);

        /// <summary>
        /// playMelody defaults to true on every setter and reset, so callers must pass false to
        /// turn the melody off.
        /// </summary>
        void SetCurrentFeatureValueToFeatureValueWithIndex(string featureName, int featureValueIndex, bool playMelody = true);
        void SetCurrentFeatureValueForFeatureWithName(string featureName, string featureValueName, bool playMelody = true);

        bool AnyChangedFeatures();
        bool AnyChangedSoundEnhancerFeatures();
        bool AnyChangedTinnitusManagerFeatures();

        void ResetAllFeatures(bool playMelody = true);
        void ResetSoundEnhancerFeatures(bool playMelody = true);
        void ResetTinnitusManagerFeatures(bool playMelody = true);
    }
}
