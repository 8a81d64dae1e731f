/*
 * Keeps one program's gains in one of two shapes, and the constructor picks the shape: the older
 * one has a cutoff selector and no handles, and the newer one has middle, two crossover selectors
 * and a handle array. A private flag, set only by the newer constructor, drives the platform and
 * support properties. P6 and Dooku are told apart by handle count alone. Equality compares every
 * field, with the handle arrays compared element by element.
 */
using System.Linq;

namespace CyveZo.App.HI.BaseTypes
{
    /// <summary>
    /// The gains of one program. Bass, Middle and Treble are in quarter dB (-24..24).
    /// P4/P5 have bass and treble with a cutoff frequency selector; P6 (9 gain handles), Dooku
    /// and OTC (10 gain handles) add middle and the low/high crossover frequency selectors.
    /// GainDataUtility converts it from and to the bytes of the instrument.
    /// </summary>
    public struct GainInfoBLE
    {
        private const byte CutoffFrequencySelectorDefault = 5; // 1500 Hz
        private const byte CrossoverFrequencyLowSelectorDefault = 3; // 1000 Hz
        private const byte CrossoverFrequencyHighSelectorDefault = 6; // 3000 Hz

        /// <summary>
        /// False for a default-constructed struct and after the three-argument constructor, so both
        /// read as P4/P5.
        /// </summary>
        private readonly bool p6OrLater;

        /// <summary>
        /// Chaining to this() zeroes every field first, so Middle and the crossover selectors start
        /// at 0.
        /// </summary>
        public GainInfoBLE(sbyte bass, sbyte treble, byte cutoffFrequencySelector) : this()
        {
            Bass = bass;
            Treble = treble;
            CutoffFrequencySelector = cutoffFrequencySelector;
            // An empty array rather than null, so GainHandlesSupported reads false.
            GainHandles = new GainHandle[0];
        }

        public GainInfoBLE(sbyte bass, sbyte middle, sbyte treble, byte crossoverFrequencyLowSelector,
            byte crossoverFrequencyHighSelector, bool isOTC, GainHandle[] gainHandles) : this()
        {
            p6OrLater = true;
            Bass = bass;
            Middle = middle;
            Treble = treble;
            CrossoverFrequencyLowSelector = crossoverFrequencyLowSelector;
            CrossoverFrequencyHighSelector = crossoverFrequencyHighSelector;
            IsOTC = isOTC;
            GainHandles = gainHandles;
        }

        public static GainInfoBLE Default(bool p6OrLater, bool isOTC, int nbOfGainHandles)
        {
            if (!p6OrLater)
                return new GainInfoBLE(0, 0, CutoffFrequencySelectorDefault);
            // A new array is filled with zero-offset handles. The count is not checked, so any
            // count other than 9 or 10 leaves IsP6 and IsDooku both false.
            return new GainInfoBLE(0, 0, 0, CrossoverFrequencyLowSelectorDefault, CrossoverFrequencyHighSelectorDefault,
                isOTC, new GainHandle[nbOfGainHandles]);
        }

        public sbyte Bass { get; set; }

        public sbyte Middle { get; set; }

        public sbyte Treble { get; set; }

        public byte CutoffFrequencySelector { get; set; }

        public byte CrossoverFrequencyLowSelector { get; set; }

        public byte CrossoverFrequencyHighSelector { get; set; }

        public GainHandle[] GainHandles { get; }

        public bool IsOTC { get; }

        public bool IsP4P5 => !p6OrLater;

        public bool IsP6 => p6OrLater && GainHandles?.Length == 9;

        /// <summary>
        /// IsOTC is not consulted, so an OTC program with 10 handles also reads as Dooku.
        /// </summary>
        public bool IsDooku => p6OrLater && GainHandles?.Length == 10;

        public bool MiddleSupported => p6OrLater;

        public bool CutoffFrequencySelectorSupported => !p6OrLater;

        public bool CrossoverFrequencySelectorsSupported => p6OrLater;

        /// <summary>
        /// Depends on the array, not the flag, so a newer-shape value built with an empty array
        /// reports no handles.
        /// </summary>
        public bool GainHandlesSupported => GainHandles != null && GainHandles.Length > 0;

        public static bool operator ==(GainInfoBLE lhs, GainInfoBLE rhs)
        {
            return lhs.p6OrLater == rhs.p6OrLater && lhs.IsOTC == rhs.IsOTC
                && lhs.Bass == rhs.Bass && lhs.Middle == rhs.Middle && lhs.Treble == rhs.Treble
                && lhs.CutoffFrequencySelector == rhs.CutoffFrequencySelector
                && lhs.CrossoverFrequencyLowSelector == rhs.CrossoverFrequencyLowSelector
                && lhs.CrossoverFrequencyHighSelector == rhs.CrossoverFrequencyHighSelector
                && (lhs.GainHandles ?? new GainHandle[0]).SequenceEqual(rhs.GainHandles ?? new GainHandle[0]);
        }

        public static bool operator !=(GainInfoBLE lhs, GainInfoBLE rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return obj is GainInfoBLE other && this == other;
        }

        public override int GetHashCode()
        {
            // Mixes only the gains and crossover selectors. Treble is cast to byte so a negative
            // treble does not set the bits above its own byte.
            return (Bass << 16) ^ (Middle << 8) ^ (byte)Treble ^ (CrossoverFrequencyLowSelector << 24) ^ (CrossoverFrequencyHighSelector << 28);
        }

        public override string ToString()
        {
            if (IsP4P5)
                return $"Bass={Bass} Treble={Treble} Cutoff={CutoffFrequencySelector}";
            return $"Bass={Bass} Middle={Middle} Treble={Treble} XLow={CrossoverFrequencyLowSelector} XHigh={CrossoverFrequencyHighSelector}{(IsOTC ? " OTC" : "")}\n"
                + "Handles (soft/loud dB): " + string.Join(" ", GainHandles.Select(h => $"{h.SoftOffset}/{h.LoudOffset}"));
        }
    }
}
