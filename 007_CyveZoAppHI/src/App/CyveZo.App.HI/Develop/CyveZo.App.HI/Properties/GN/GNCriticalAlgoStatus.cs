/*
 * Reads an eight-bit status per program from a 22-byte cached value and exposes each bit through a
 * named getter. Each getter rebuilds the BitVector for its program. ToString prints a header of
 * the eight bit labels, then one row per program, prefixed with that program's label.
 */
namespace CyveZo.App.HI.GN
{
    using System;
    using System.Linq;
    using System.Text;
    using CyveZo.App.HI.Platform;
    using global::Common;

    public class GNCriticalAlgoStatus : PlatformProperty
    {
        const int NB_OF_HI_PROGRAMS = 11;
        const int NB_OF_STATUS_BITS = 8;

        private readonly string[] LABELS_FOR_PROGRAMS =
            new string[] { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC", "IP", "BT" };

        /// <summary>
        /// The label order matches the bit indexes the getters below use: TSG is bit 0 and EXB is
        /// bit 7.
        /// </summary>
        private readonly string[] LABELS_FOR_STATUS_BITS =
            new string[] { "TSG", "SAT", "FRQ", "E2V", "TIM", "GAI", "E2P", "EXB" };

        public BitVector GetCriticalAlgoStatus(byte programIndex)
        {
            // The data must be exactly 11 × 2 = 22 bytes and the index below 11; otherwise an
            // eight-bit vector built without data is returned.
            if (this.Data != null
                && this.Data.Length == NB_OF_HI_PROGRAMS * sizeof(UInt16)
                && programIndex < NB_OF_HI_PROGRAMS)
            {
                return new BitVector(
                    this.Data.Skip(programIndex * 2).Take(1).ToArray(),
                    NB_OF_STATUS_BITS,
                    LABELS_FOR_STATUS_BITS);
            }
            else
            {
                return new BitVector(NB_OF_STATUS_BITS, LABELS_FOR_STATUS_BITS);
            }
        }

        public bool GetTSGEnabled(byte programIndex)
        {
            return this.GetCriticalAlgoStatus(programIndex)[0];
        }

        public bool GetSatisfyEnabled(byte programIndex)
        {
            return this.GetCriticalAlgoStatus(programIndex)[1];
        }

        public bool GetFrequencyLoweringEnabled(byte programIndex)
        {
            return this.GetCriticalAlgoStatus(programIndex)[2];
        }

        public bool GetE2EVolumeSyncEnabled(byte programIndex)
        {
            return this.GetCriticalAlgoStatus(programIndex)[3];
        }

        public bool GetTimerEnabled(byte programIndex)
        {
            return this.GetCriticalAlgoStatus(programIndex)[4];
        }

        public bool GetIPhoneGainHandlerEnabled(byte programIndex)
        {
            return this.GetCriticalAlgoStatus(programIndex)[5];
        }

        public bool GetE2EProgramSyncEnabled(byte programIndex)
        {
            return this.GetCriticalAlgoStatus(programIndex)[6];
        }

        public bool GetExtendedBandwidthEnabled(byte programIndex)
        {
            return this.GetCriticalAlgoStatus(programIndex)[7];
        }

        private string FormatCriticalAlgoStatus(byte programIndex)
        {
            // Takes the second line of the BitVector text as the row of bits, so that text must
            // contain a newline or the index throws.
            string bits = this.GetCriticalAlgoStatus(programIndex).ToString().Split('\n')[1];

            return string.Format(
                "{0}:{1}",
                this.LABELS_FOR_PROGRAMS[programIndex],
                @bits);
        }

        public override string ToString()
        {
            StringBuilder retVal = new StringBuilder();

            retVal.Append("    ");
            // Labels are joined by single spaces, with no trailing space, after a four-space
            // indent.
            for (byte i = 0; i < GNCriticalAlgoStatus.NB_OF_STATUS_BITS; i++)
            {
                retVal.Append(this.LABELS_FOR_STATUS_BITS[i]);
                if (i < GNCriticalAlgoStatus.NB_OF_STATUS_BITS - 1)
                {
                    retVal.Append(" ");
                }
            }

            retVal.Append("\n");

            // All eleven programs get a row, separated by newlines with none after the last.
            for (byte i = 0; i < GNCriticalAlgoStatus.NB_OF_HI_PROGRAMS; i++)
            {
                retVal.Append(this.FormatCriticalAlgoStatus(i));
                if (i < NB_OF_HI_PROGRAMS - 1)
                {
                    retVal.Append("\n");
                }
            }

            return retVal.ToString();
        }
    }
}
