/*
 * Holds the signed dB offsets for soft and loud input at one handle, with equality over both
 * offsets and a factory for a run of zero handles.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.App.HI.BaseTypes
{
    /// <summary>
    /// Gain offsets in dB for soft and for loud input at one gain handle (frequency point) of P6 and later.
    /// </summary>
    public struct GainHandle
    {
        public GainHandle(sbyte softOffset, sbyte loudOffset)
        {
            SoftOffset = softOffset;
            LoudOffset = loudOffset;
        }

        public sbyte SoftOffset { get; }

        public sbyte LoudOffset { get; }

        public static GainHandle Default()
        {
            return new GainHandle(0, 0);
        }

        /// <summary>
        /// Repeat yields the same zero handle nbOfGainHandles times, and a count of 0 gives an
        /// empty sequence.
        /// </summary>
        public static IEnumerable<GainHandle> DefaultGainHandles(byte nbOfGainHandles)
        {
            return Enumerable.Repeat(Default(), nbOfGainHandles);
        }

        public static bool operator ==(GainHandle lhs, GainHandle rhs)
        {
            return lhs.SoftOffset == rhs.SoftOffset && lhs.LoudOffset == rhs.LoudOffset;
        }

        public static bool operator !=(GainHandle lhs, GainHandle rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return obj is GainHandle other && this == other;
        }

        public override int GetHashCode()
        {
            // Soft is shifted up and loud is cast to byte so loud's sign bits stay out of soft's
            // bits; soft 1, loud -1 gives 0x100 ^ 0xFF = 0x1FF.
            return (SoftOffset << 8) ^ (byte)LoudOffset;
        }
    }
}
