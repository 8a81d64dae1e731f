/*
 * Holds standard feature settings as StandardFeaturesBLE and caches the last value written or
 * parsed from an 8- or 9-byte payload. When the value to write has IsDooku set, the payload is
 * prefixed with the current active program read from GNCurrentActiveProgram. Otherwise the feature
 * array is written unchanged.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNStdFeatures : PlatformProperty
    {
        private StandardFeaturesBLE? lastKnownValue = null;

        public StandardFeaturesBLE? GetLastKnownStdFeatures()
        {
            // Other payload lengths leave the cache untouched, so the last known value is
            // returned.
            if (Data != null && (Data.Length == 8 || Data.Length == 9))
            {
                lastKnownValue = new StandardFeaturesBLE(Data);
            }
            return lastKnownValue;
        }

        public override string ToString()
        {
            var features = GetLastKnownStdFeatures();
            if (!lastKnownValue.HasValue)
            {
                return "N/A";
            }

            return "F1 F2 F3 F4 F5 F6 F7 F8" 
                + (lastKnownValue.Value.IsDooku ? " F9" : "")
                + "\n" + features.ToString();
        }

        public async Task SetStdFeatures(StandardFeaturesBLE stdFeatures)
        {
            // The cache is updated before the write, so it already holds the new value while the
            // write is in progress.
            lastKnownValue = stdFeatures;
            if (stdFeatures.IsDooku)
            {
                // For example, with 8 features and active program 2, the payload is 9 bytes: 2
                // followed by the 8 feature bytes.
                byte[] data = new byte[stdFeatures.NbOfStandardFeatures + 1];
                GNCurrentActiveProgram activeProgram = await platform.Get<GNCurrentActiveProgram>();
                data[0] = activeProgram.GetCurrentActiveProgram();
                System.Array.Copy(stdFeatures.StandardFeaturesArray, 0, data, 1, stdFeatures.NbOfStandardFeatures);
                await Write(data);
            }
            else
                await Write(stdFeatures.StandardFeaturesArray);
        }
    }
}
