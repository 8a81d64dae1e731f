// Stand-in for Android's Java.Util.UUID (Mono.Android).
using System;

namespace Java.Util
{
    public sealed class UUID : Lang.Object
    {
        internal readonly Guid Value;

        internal UUID(Guid value)
        {
            Value = value;
        }

        /// <summary>
        /// Bad text throws FormatException, not Java's IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => Value.ToString("D");

        public override bool Equals(object obj) => obj is UUID other && other.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();
    }
}
