/*
 * Keeps a comparable value within an inclusive lower and upper bound.
 */
using System;

namespace Common.Extentions
{
    public static class ClampExtentions
    {
        public static T Clamp<T>(
           this T value, T min, T max )
           where T : IComparable<T>
        {
            // The lower bound is tested first, so when min exceeds max, any value below min
            // returns min.
            if ( value.CompareTo( min ) < 0 )
            {
                return min;
            }

            if ( value.CompareTo( max ) > 0 )
            {
                return max;
            }

            return value;
        }

    }
}
