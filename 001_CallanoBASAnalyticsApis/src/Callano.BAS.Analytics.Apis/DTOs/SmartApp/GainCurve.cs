/*
 * Holds one gain curve. The type is stored as the enum member's name, and the Value label and the
 * X and Y arrays are stored by reference without checking that their lengths match.
 */
using System;
using Callano.Bas.Analytics.Apis.DTOs.Interfaces;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class GainCurve<T, U> : FittingBase, IGainCurve<T, U> where T : struct where U : struct
    {
        public GainCurve(Enum type, string value, T[] xAxis, U[] yAxis)
            : base(type.ToString())
        {
            Value = value;
            XAxis = xAxis;
            YAxis = yAxis;
        }

        public string Value { get; }

        public T[] XAxis { get; }

        public U[] YAxis { get; }
    }
}
