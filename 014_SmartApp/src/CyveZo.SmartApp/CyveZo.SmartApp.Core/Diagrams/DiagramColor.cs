/*
 * Splits a packed RGB integer into channels. For example, 0x336699 gives Red 0x33, Green 0x66 and
 * Blue 0x99; bits above 24 are ignored.
 */
namespace SmartApp.Core.Diagrams
{
    public class DiagramColor
    {
        public int Red { get; set; }

        public int Green { get; set; }

        public int Blue { get; set; }

        public DiagramColor(int hexValue)
        {
            Red = (hexValue >> 16) & 0xff;
            Green = (hexValue >> 8) & 0xff;
            Blue = (hexValue) & 0xff;
        }
    }
}
