/*
 * Gives a set of instrument settings value equality: a content flag, program index, two volumes,
 * gain info and a map of feature names to values. Equals compares every property, and the map by
 * its contents rather than by reference. GetHashCode folds in the same fields, so snapshots that
 * are equal also hash alike.
 */
using System;
using System.Collections.Generic;

using CyveZo.App.Common;

namespace Model
{
    public class HearingInstrumentSnapshot
    {
        public SnapshotContents ContentsFlag { get; set; }

        public ProgramIndex ProgramIndex { get; set; }

        public Volume MicrophoneVolume { get; set; }

        public Volume DeviceVolume { get; set; }

        /// <summary>
        /// Get-only and created by the initializer, so the map is never null on a new instance;
        /// callers fill it in place.
        /// </summary>
        public Dictionary<string, string> FeatureToFeatureValue { get; } = new Dictionary<string, string>();

        public GainInfo GainInfo { get; set; }

        public override bool Equals(object obj)
        {
            HearingInstrumentSnapshot snapshot = obj as HearingInstrumentSnapshot;

            return snapshot != null &&
                   ContentsFlag == snapshot.ContentsFlag &&
                   ProgramIndex == snapshot.ProgramIndex &&
                   EqualityComparer<Volume>.Default.Equals(MicrophoneVolume, snapshot.MicrophoneVolume) &&
                   EqualityComparer<Volume>.Default.Equals(DeviceVolume, snapshot.DeviceVolume) &&
                   FeaturesEqual(FeatureToFeatureValue, snapshot.FeatureToFeatureValue) &&
                   EqualityComparer<GainInfo>.Default.Equals(GainInfo, snapshot.GainInfo);
        }

        public override int GetHashCode()
        {
            int hashCode = 365092343;
            hashCode = hashCode * -1521134295 + ContentsFlag.GetHashCode();
            hashCode = hashCode * -1521134295 + ProgramIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<Volume>.Default.GetHashCode(MicrophoneVolume);
            hashCode = hashCode * -1521134295 + EqualityComparer<Volume>.Default.GetHashCode(DeviceVolume);
            hashCode = hashCode * -1521134295 + FeaturesHashCode(FeatureToFeatureValue);
            hashCode = hashCode * -1521134295 + EqualityComparer<GainInfo>.Default.GetHashCode(GainInfo);
            return hashCode;
        }

        private static bool FeaturesEqual(Dictionary<string, string> first, Dictionary<string, string> second)
        {
            // Also covers both arguments being null.
            if (ReferenceEquals(first, second)) return true;
            // Once the counts match, finding each of first's keys in second shows that both maps
            // hold the same key set.
            if (first == null || second == null || first.Count != second.Count) return false;
            foreach (KeyValuePair<string, string> pair in first)
            {
                string value;
                // string.Equals is ordinal and treats two null values as equal.
                if (!second.TryGetValue(pair.Key, out value) || !string.Equals(pair.Value, value)) return false;
            }
            return true;
        }

        private static int FeaturesHashCode(Dictionary<string, string> features)
        {
            if (features == null) return 0;
            int hash = 0;
            foreach (KeyValuePair<string, string> pair in features)
            {
                // XOR ignores enumeration order, so maps that FeaturesEqual accepts hash the same
                // whatever their insertion order. Dictionary keys cannot be null, so only the
                // value needs a null check.
                hash ^= (pair.Key.GetHashCode() * 397) ^ (pair.Value == null ? 0 : pair.Value.GetHashCode());
            }
            return hash;
        }
    }
}
