/*
 * Sorts nine fixed band frequencies into bass (at or below the first cutoff), mid (above it, up to
 * the second) and treble (above the second). With cutoffs 750 and 3000 this gives bass 3, mid 4
 * and treble 2. The counts sum to nine only when the first cutoff is not above the second.
 */
using System.Linq;

namespace SmartApp.Core.Services.Connection
{
    public class FrequencyBands
    {
        public int TotalFrequencyBandNumber => SupportedFrequencyBands.Length;

        public int BassFrequencyBandNumber { get; private set; }

        public int MidFrequencyBandNumber { get; private set; }

        public int TrebelFrequencyBandNumber { get; private set; }

        public FrequencyBands(int firstCutOffFrequency, int secondCutOffFrequency)
        {
            BassFrequencyBandNumber = SupportedFrequencyBands.Count(i => i <= firstCutOffFrequency);
            MidFrequencyBandNumber = SupportedFrequencyBands.Count(i => i > firstCutOffFrequency && i <= secondCutOffFrequency);
            TrebelFrequencyBandNumber = SupportedFrequencyBands.Count(i => i > secondCutOffFrequency);
        }

        private static readonly int[] SupportedFrequencyBands = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
    }
}
