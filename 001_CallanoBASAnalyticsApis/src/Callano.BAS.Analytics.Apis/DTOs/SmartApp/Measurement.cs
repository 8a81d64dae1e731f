/*
 * Defines two measurement shapes under one name. The two-parameter form holds X and Y arrays
 * stored by reference, and the one-parameter form holds a single value. Both take their type as a
 * string rather than as an enum.
 */
using System;
using Callano.Bas.Analytics.Apis.DTOs.Interfaces;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class Measurement<T, U> : FittingBase, IMeasurement<T, U> where T : struct where U : struct
    {
        public Measurement(string type, T[] xAxis, U[] yAxis)
            : base(type)
        {
            XAxis = xAxis;
            YAxis = yAxis;
        }

        public T[] XAxis { get; }

        public U[] YAxis { get; }
    }

    [Serializable]
    public class Measurement<T> : FittingBase, IMeasurement<T> where T : struct
    {
        public Measurement(string type, T value)
            : base(type)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
