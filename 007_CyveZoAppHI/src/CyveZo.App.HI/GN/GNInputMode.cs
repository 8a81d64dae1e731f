/*
 * Holds one input-mode byte per program slot. GetInputMode returns 0 for indexes past the end of
 * the data or when there is no data. ToString prints a labelled grid, choosing the label set from
 * the platform's interface type.
 */
using System.Text;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNInputMode : PlatformProperty
    {
        public GNInputMode() {}

        /// <summary>
        /// The eleven program labels below line up with byte indexes 0 to 10 of Data.
        /// </summary>
        private const int NB_OF_HI_PROGRAMS = 11;
        
        readonly string[] LABELS_FOR_PROGRAMS = { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC", "IP", "BT" };
        /// <summary>
        /// The nine-label list drops IP and BT, so on newer interfaces only slots 0 to 8 are
        /// printed.
        /// </summary>
        readonly string[] LABELS_FOR_PROGRAMS_D = { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC" };
        
        public byte[] GetInputModes()
        {
            return Data;
        }

        public byte GetInputMode(byte programIndex)
        {
            if (Data != null && programIndex < Data.Length)
            {
                return Data[programIndex];
            }
            return 0;
        }

        string FormatInputMode(byte programIndex, string[] labels)
        {
            byte inputMode = GetInputMode(programIndex);
            // The mode is right-aligned in three characters, so slot 0 with mode 7 prints "P1:
            // 7".
            return string.Format("{0}:{1,3}", labels[programIndex], inputMode.ToString());
        }

        public override string ToString()
        {
            var buffer = new StringBuilder();
            // Interface types at or above the Montague value use the shorter label list.
            var labels = platform.InterfaceType >= GNInterfaceTypes.GN_INTERFACETYPE_MONTAGUE ? LABELS_FOR_PROGRAMS_D : LABELS_FOR_PROGRAMS;
            for (byte i = 0; i < labels.Length; i++)
            {
                buffer.Append(FormatInputMode(i, labels));
                // A line break follows indexes 3, 5 and 8, and two spaces follow the others below
                // 10. With eleven labels the rows are P1–P4, --/AP, SA–SC and IP/BT, and the final
                // BT gets no padding.
                switch (i)
                {
                    case 3:
                    case 5:
                    case 8:
                        buffer.Append("\n");
                        break;
                    default:
                        if(i < 10) buffer.Append("  ");
                        break;
                }
            }
            return buffer.ToString();
        }
        
    }
}
