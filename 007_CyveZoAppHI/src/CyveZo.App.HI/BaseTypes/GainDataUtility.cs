using System;

namespace CyveZo.App.HI.BaseTypes
{
    /// <summary>
    /// Converts the gain data of one program between the instrument's bytes and GainInfoBLE.
    /// P4/P5 (GNGainData), 3 bytes: bass, treble (sbyte, quarter dB), cutoff frequency selector.
    /// P6 (12 bytes, 9 handles) and Dooku (13 bytes, 10 handles), values as signed nibbles in dB:
    ///   byte 0: bass | low crossover selector &lt;&lt; 4, byte 1: middle | high crossover selector &lt;&lt; 4,
    ///   byte 2: treble, bytes 3..: one per gain handle, soft offset | loud offset &lt;&lt; 4.
    /// OTC (Wolverine, 24 bytes, 10 handles): bass, middle, treble (sbyte, dB),
    ///   low crossover selector | high crossover selector &lt;&lt; 4, then soft and loud offset (sbyte, dB) per handle.
    /// </summary>
    public static class GainDataUtility
    {
        private const int HandlesOffset = 3;
        private const int HandlesOffsetOTC = 4;
        private const int GainDataSizeOTC = 24;
        private const int NbOfGainHandlesP6 = 9;
        private const int NbOfGainHandlesDooku = 10;

        /// <summary>
        /// A gain from quarter dB (P4/P5 range, -24..24) to whole dB (P6/Dooku range, -6..6), rounded.
        /// </summary>
        public static int ConvertValueFromP4P5RangeToP6DookuRange(int value)
        {
            return (int)Math.Round(value / 4.0, MidpointRounding.AwayFromZero);
        }

        private static sbyte ConvertValueFromP6DookuRangeToP4P5Range(int value)
        {
            return (sbyte)Math.Clamp(value * 4, sbyte.MinValue, sbyte.MaxValue);
        }

        private static sbyte LowNibble(byte value)
        {
            return (sbyte)((sbyte)(value << 4) >> 4);
        }

        private static sbyte HighNibble(byte value)
        {
            return (sbyte)((sbyte)value >> 4);
        }

        private static int Nibble(int value)
        {
            return Math.Clamp(value, -8, 7) & 0x0F;
        }

        public static GainInfoBLE CreateGainInfoFromGainDataP4P5(byte[] data)
        {
            if (data == null || data.Length < 3)
                return GainInfoBLE.Default(false, false, 0);
            return new GainInfoBLE((sbyte)data[0], (sbyte)data[1], data[2]);
        }

        public static GainInfoBLE CreateGainInfoFromGainDataP6(byte[] data)
        {
            return CreateGainInfoFromNibbles(data, NbOfGainHandlesP6);
        }

        public static GainInfoBLE CreateGainInfoFromGainDataDooku(byte[] data)
        {
            return CreateGainInfoFromNibbles(data, NbOfGainHandlesDooku);
        }

        private static GainInfoBLE CreateGainInfoFromNibbles(byte[] data, int nbOfGainHandles)
        {
            if (data == null || data.Length < HandlesOffset + nbOfGainHandles)
                return GainInfoBLE.Default(true, false, nbOfGainHandles);

            var handles = new GainHandle[nbOfGainHandles];
            for (int i = 0; i < handles.Length; i++)
            {
                byte handle = data[HandlesOffset + i];
                handles[i] = new GainHandle(LowNibble(handle), HighNibble(handle));
            }
            return new GainInfoBLE(
                ConvertValueFromP6DookuRangeToP4P5Range(LowNibble(data[0])),
                ConvertValueFromP6DookuRangeToP4P5Range(LowNibble(data[1])),
                ConvertValueFromP6DookuRangeToP4P5Range(LowNibble(data[2])),
                (byte)(data[0] >> 4), (byte)(data[1] >> 4), false, handles);
        }

        public static GainInfoBLE CreateGainInfoFromGainDataWolverine(byte[] data)
        {
            if (data == null || data.Length < GainDataSizeOTC)
                return GainInfoBLE.Default(true, true, NbOfGainHandlesDooku);

            var handles = new GainHandle[NbOfGainHandlesDooku];
            for (int i = 0; i < handles.Length; i++)
            {
                handles[i] = new GainHandle((sbyte)data[HandlesOffsetOTC + 2 * i], (sbyte)data[HandlesOffsetOTC + 2 * i + 1]);
            }
            return new GainInfoBLE(
                ConvertValueFromP6DookuRangeToP4P5Range((sbyte)data[0]),
                ConvertValueFromP6DookuRangeToP4P5Range((sbyte)data[1]),
                ConvertValueFromP6DookuRangeToP4P5Range((sbyte)data[2]),
                (byte)(data[3] & 0x0F), (byte)(data[3] >> 4), true, handles);
        }

        /// <summary>
        /// The 3 bytes of a P4/P5, or the 12 (P6) or 13 (Dooku) bytes of a later instrument.
        /// </summary>
        public static byte[] CreateGainDataFromGainInfo(GainInfoBLE gainInfo)
        {
            if (gainInfo.IsP4P5)
                return new[] { (byte)gainInfo.Bass, (byte)gainInfo.Treble, gainInfo.CutoffFrequencySelector };

            var handles = gainInfo.GainHandles;
            var data = new byte[HandlesOffset + handles.Length];
            data[0] = (byte)(Nibble(ConvertValueFromP4P5RangeToP6DookuRange(gainInfo.Bass)) | (gainInfo.CrossoverFrequencyLowSelector << 4));
            data[1] = (byte)(Nibble(ConvertValueFromP4P5RangeToP6DookuRange(gainInfo.Middle)) | (gainInfo.CrossoverFrequencyHighSelector << 4));
            data[2] = (byte)Nibble(ConvertValueFromP4P5RangeToP6DookuRange(gainInfo.Treble));
            for (int i = 0; i < handles.Length; i++)
            {
                data[HandlesOffset + i] = (byte)(Nibble(handles[i].SoftOffset) | (Nibble(handles[i].LoudOffset) << 4));
            }
            return data;
        }

        public static byte[] CreateGainDataFromGainInfoOTC(GainInfoBLE gainInfo)
        {
            var data = new byte[GainDataSizeOTC];
            data[0] = (byte)ConvertValueFromP4P5RangeToP6DookuRange(gainInfo.Bass);
            data[1] = (byte)ConvertValueFromP4P5RangeToP6DookuRange(gainInfo.Middle);
            data[2] = (byte)ConvertValueFromP4P5RangeToP6DookuRange(gainInfo.Treble);
            data[3] = (byte)((gainInfo.CrossoverFrequencyLowSelector & 0x0F) | (gainInfo.CrossoverFrequencyHighSelector << 4));
            for (int i = 0; i < NbOfGainHandlesDooku && i < gainInfo.GainHandles.Length; i++)
            {
                data[HandlesOffsetOTC + 2 * i] = (byte)gainInfo.GainHandles[i].SoftOffset;
                data[HandlesOffsetOTC + 2 * i + 1] = (byte)gainInfo.GainHandles[i].LoudOffset;
            }
            return data;
        }
    }
}
