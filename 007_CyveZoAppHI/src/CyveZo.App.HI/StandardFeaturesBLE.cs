using System;
using System.Linq;

namespace CyveZo.App.HI
{
    /// <summary>
    /// The standard features of one program: one feature value command id per byte,
    /// 8 on P5/P6 and 9 on Dooku; 0xFF marks a feature that is not available.
    /// </summary>
    public struct StandardFeaturesBLE
    {
        private const byte FeatureDisabled = 0xFF;

        public StandardFeaturesBLE(byte[] standardFeatures)
        {
            StandardFeaturesArray = (byte[])standardFeatures.Clone();
        }

        public static StandardFeaturesBLE Default(int nbOfStandardFeatures)
        {
            return new StandardFeaturesBLE(Enumerable.Repeat(FeatureDisabled, nbOfStandardFeatures).ToArray());
        }

        public byte[] StandardFeaturesArray { get; }

        public byte NbOfStandardFeatures => (byte)(StandardFeaturesArray?.Length ?? 0);

        public bool IsP5P6 => NbOfStandardFeatures == 8;

        public bool IsDooku => NbOfStandardFeatures == 9;

        public byte this[int index]
        {
            get { return StandardFeaturesArray[index]; }
            set { StandardFeaturesArray[index] = value; }
        }

        public static bool operator ==(StandardFeaturesBLE lhs, StandardFeaturesBLE rhs)
        {
            if (lhs.StandardFeaturesArray == null || rhs.StandardFeaturesArray == null)
                return lhs.StandardFeaturesArray == rhs.StandardFeaturesArray;
            return lhs.StandardFeaturesArray.SequenceEqual(rhs.StandardFeaturesArray);
        }

        public static bool operator !=(StandardFeaturesBLE lhs, StandardFeaturesBLE rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return obj is StandardFeaturesBLE other && this == other;
        }

        public override int GetHashCode()
        {
            return StandardFeaturesArray == null ? 0 : StandardFeaturesArray.Aggregate(17, (hash, b) => hash * 31 + b);
        }

        /// <summary>
        /// The values in hex, two digits each, under the labels "F1 F2 ...".
        /// </summary>
        public override string ToString()
        {
            return StandardFeaturesArray == null ? "" : BitConverter.ToString(StandardFeaturesArray).Replace('-', ' ');
        }
    }
}
