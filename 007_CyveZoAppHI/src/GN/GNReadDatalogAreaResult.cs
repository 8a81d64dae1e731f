/*
 * Decodes a data-logging area, picking its layout from the data length. A 40-byte area holds total
 * use time, seven per-preset use times and satisfy progress. A 12-byte area holds total use time,
 * timer progress and satisfy progress. Use-time and timer words have their 16-bit halves swapped,
 * and use times are then scaled to seconds. Any other length makes every getter return 0.
 */
using System;
using CyveZo.App.HI.Platform;
using System.Text;
using static System.BitConverter;

namespace CyveZo.App.HI.GN
{
    public class GNReadDatalogAreaResult : PlatformProperty
    {
        /// <summary>
        /// Indexed by preset number 0 to 6 in ToString, so its length must stay equal to
        /// NB_OF_HI_PRESETS.
        /// </summary>
        private static readonly string[] LABELS_FOR_PRESETS = { "P1", "P2", "P3", "P4", "AP", "SAS", "BTB" };

        private const int NB_OF_HI_PRESETS = 7;

        /// <summary>
        /// Ten dwords, of which only dwords 0 to 7 and 9 are read.
        /// </summary>
        private const byte DATA_LOGGING_AREA_LENGTH_P4_P5 = 40;
        private const byte DATA_LOGGING_AREA_LENGTH_P6 = 3 * 4;

        private const byte TOTAL_USE_TIME_DWORD_OFFSET = 0; // available on P4, P5 and P6

        private const byte USE_TIME_PER_PRESET_DWORD_OFFSET = 1; // available on P4 and P5
        private const byte TIMER_PROGRESS_DWORD_OFFSET = 1; // available on P6

        private const byte SATISFY_PROGRESS_DWORD_OFFSET_P4_P5 = 9; // available on P4 and P5
        private const byte SATISFY_PROGRESS_DWORD_OFFSET_P6 = 2; // available on P6

        private const uint SATISFY_PROGRESS_LOCAL_MASK  = 0x0000ffff;
        private const uint SATISFY_PROGRESS_REMOTE_MASK = 0xffff0000;

        /// <summary>
        /// Exchanges the two 16-bit halves, e.g. 0x12345678 becomes 0x56781234.
        /// </summary>
        private uint SwapWords(uint value)
        {
            return ((value & SATISFY_PROGRESS_LOCAL_MASK) << 16) + ((value & SATISFY_PROGRESS_REMOTE_MASK) >> 16);
        }

        /// <summary>
        /// Any value with bit 31 set is clamped to 0x7fffffff so it stays within the signed 32-bit
        /// range. Smaller values pass unchanged.
        /// </summary>
        private uint Crop32Bit(uint value)
        {
            if ((value & 0x8000_0000) == 0)
                return value;

            return 0x7fff_ffff;
        }

        // Convert from the coyote time unit, to the time in seconds
        private uint CoyoteTime2Seconds(uint coyoteTime)
        {
            // Scaled in floating point and truncated by the cast, e.g. 1000 becomes 4999 seconds.
            return (uint)(Crop32Bit(coyoteTime) * 4.99968);
        }

        public uint GetTotalUseTime() 
        {
            if (Data != null && (IsP4P5() || IsP6()))
            {
                // Offset 0 is both the dword index and the byte offset, so no scaling by 4 is
                // needed. ToUInt32 reads in the platform's byte order.
                var coyoteTime = ToUInt32(Data, TOTAL_USE_TIME_DWORD_OFFSET);
                var coyoteTimeSwapped = SwapWords(coyoteTime);
                return CoyoteTime2Seconds(coyoteTimeSwapped);
            }

            return 0;
        }

        private bool IsP4P5()
        {
            return Data != null && Data.Length == DATA_LOGGING_AREA_LENGTH_P4_P5;
        }

        private bool IsP6()
        {
            return Data != null && Data.Length == DATA_LOGGING_AREA_LENGTH_P6;
        }

        public bool IsUseTimePerPresetSupported
        {
            get { return IsP4P5(); }
        }
        public uint GetUseTimePerPreset(byte presetIndex) 
        {
            if (IsUseTimePerPresetSupported && presetIndex < NB_OF_HI_PRESETS)
            {
                // The byte offset is (1 + preset) × 4, e.g. preset 3 reads bytes 12 to 15 and
                // preset 6 reads bytes 28 to 31, inside the 40 bytes.
                var coyoteTime = ToUInt32(Data, (USE_TIME_PER_PRESET_DWORD_OFFSET + presetIndex) * 4);
                var coyoteTimeSwapped = SwapWords(coyoteTime);
                return CoyoteTime2Seconds(coyoteTimeSwapped);
            }

            return 0;
        }

        public bool IsTimerProgressSupported
        {
            get { return IsP6(); }
        }
        public uint GetTimerProgress()
        {
            if (IsTimerProgressSupported)
            {
                // Only the halves are swapped; unlike the use times, this word is not converted to
                // seconds.
                return SwapWords(ToUInt32(Data, TIMER_PROGRESS_DWORD_OFFSET * 4));
            }

            return 0;
        }
        
        private uint GetSatisfyProgress()
        {
            if (IsP4P5())
            {
                // Returned without a word swap, so the low half is the local value and the high
                // half the remote one.
                return ToUInt32(Data, SATISFY_PROGRESS_DWORD_OFFSET_P4_P5 * 4);
            }
            else if (IsP6())
            {
                return ToUInt32(Data, SATISFY_PROGRESS_DWORD_OFFSET_P6 * 4);
            }
            return 0;
        }
        public ushort GetSatisfyProgressLocal()
        {
            return (ushort)(GetSatisfyProgress() & SATISFY_PROGRESS_LOCAL_MASK);
        }

        public ushort GetSatisfyProgressRemote()
        {
            // Swapping moves the high half into the low one, so 0xAAAABBBB gives 0xAAAA here and
            // 0xBBBB from the local getter.
            return (ushort)(SwapWords(GetSatisfyProgress()) & SATISFY_PROGRESS_LOCAL_MASK);
        }

        private string FormatUseTime(uint useTime)
        {
            // Prints raw seconds, then hours, minutes and seconds, e.g. 3725 gives 1h02m05s.
            return string.Format("{0,6} {1,3}h{2,2}m{3,2}s",
                useTime,
                (int)useTime / 3600,
                ((int)useTime % 3600 / 60).ToString("D2"),
                ((int)useTime % 60).ToString("D2"));
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("Use Time Tot.: {0}\n", FormatUseTime(GetTotalUseTime()));

            if (IsUseTimePerPresetSupported)
            {
                for (byte presetIndex = 0; presetIndex < NB_OF_HI_PRESETS; presetIndex++)
                {
                    builder.AppendFormat("Use Time {0,-3} : {1}\n", LABELS_FOR_PRESETS[presetIndex], FormatUseTime(GetUseTimePerPreset(presetIndex)));
                }
            }

            if (IsTimerProgressSupported)
            {
                builder.AppendFormat("Timer Progr. : 0x{0}\n", GetTimerProgress().ToString("X8"));
            }

            // Printed for either layout, and shows 0x0000 when the length matches neither.
            builder.AppendFormat("Sat Progr Loc: 0x{0}\n", GetSatisfyProgressLocal().ToString("X4"));
            builder.AppendFormat("Sat Progr Rem: 0x{0}", GetSatisfyProgressRemote().ToString("X4"));

            return builder.ToString();
        }
    } // class GNReadDatalogAreaResult
}
