/*
 * Keeps feature descriptors in memory, keyed by feature name, so callers can check, read,
 * overwrite or drop them all at once. A name must be set before it is read, or
 * GetFeatureDescriptor throws.
 */
using System.Collections.Generic;
using CyveZo.App.Model.Managers;

namespace Model
{
    public class AdvancedFeaturesCache
    {
        private Dictionary<string, FeatureDescriptor> featureDescriptorCache =
            new Dictionary<string, FeatureDescriptor>();

        public void Clear()
        {
            featureDescriptorCache.Clear();
        }

        public bool HasFeatureDescriptor(string featureName)
        {
            return featureDescriptorCache.ContainsKey(featureName);
        }

        public FeatureDescriptor GetFeatureDescriptor(string featureName)
        {
            // A name that was never set, or was dropped by Clear, raises InvalidStateException
            // instead of a KeyNotFoundException.
            if (!HasFeatureDescriptor(featureName))
                throw new Common.InvalidStateException();

            return featureDescriptorCache[featureName];
        }

        public void SetFeatureDescriptor(string featureName, FeatureDescriptor featureDescriptor)
        {
            // Indexer assignment replaces an existing entry for the same name instead of throwing.
            featureDescriptorCache[featureName] = featureDescriptor;
        }
    }
}
