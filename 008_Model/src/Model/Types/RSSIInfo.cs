using System;

namespace Model
{
    /// <summary>
    /// Signal strength of an instrument: the latest reading and the moving average, in dBm.
    /// </summary>
    public struct RSSIInfo
    {
        public RSSIInfo(int currentValuedB, int movingAveragedB)
        {
            CurrentValuedB = currentValuedB;
            MovingAveragedB = movingAveragedB;
        }

        public int CurrentValuedB { get; set; }

        public int MovingAveragedB { get; set; }

        /// <summary>The moving average as a quality from 0 (-100 dBm or less) to 100 (-50 dBm or more).</summary>
        public int MovingAveragePercent => Math.Clamp(2 * (MovingAveragedB + 100), 0, 100);

        public static RSSIInfo Default() => new RSSIInfo(-100, -100);
    }

    public class RSSIUpdatedEventArgs : EventArgs
    {
        public RSSIUpdatedEventArgs(RSSIInfo rssiInfo)
        {
            RSSIInfo = rssiInfo;
        }

        public RSSIInfo RSSIInfo { get; }
    }
}
