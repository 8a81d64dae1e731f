/*
 * Holds one audiogram series. The base Type and the Side are stored as the names of the given enum
 * members, and the X and Y arrays and marker labels are stored by reference without any length
 * checks.
 */
using System;
using Callano.Bas.Analytics.Apis.DTOs.Interfaces;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class Audiogram<T, U> : FittingBase, IAudiogram<T, U> where T : struct where U : struct
    {
        public Audiogram(Enum type, Enum side, T[] xAxis, U[] yAxis, string[] markers)
            : base(type.ToString())
        {
            Side = side.ToString();
            XAxis = xAxis;
            YAxis = yAxis;
            Markers = markers;
        }

        public string Side { get; }

        public T[] XAxis { get; }

        public U[] YAxis { get; }

        public string[] Markers { get; }
    }
}
