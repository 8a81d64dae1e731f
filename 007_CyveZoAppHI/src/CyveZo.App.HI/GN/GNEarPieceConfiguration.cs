/*
 * Reads a three-byte record: byte 0 is the vent configuration, byte 1 the tube length and byte 2
 * the dome size.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNEarPieceConfiguration : PlatformProperty
    {
        public GNEarPieceConfiguration() { }

        /// <summary>
        /// Each getter checks for exactly three bytes on its own and returns 0 for any other length
        /// or for null.
        /// </summary>
        public int GetVentConfiguration()
        {
            if (Data != null && Data.Length == 3)
                return Data[0];
            return 0;
        }

        public int GetTubeLength()
        {
            if (Data != null && Data.Length == 3)
                return Data[1];
            return 0;
        }

        public int GetDomeSize()
        {
            if (Data != null && Data.Length == 3)
                return Data[2];
            return 0;
        }

        public override string ToString()
        {
            // Each value is right-aligned in three characters on its own line, so a vent value of
            // 5 prints as "  5".
            return string.Format("Vent Configuration: {0,3}\nTube Length       : {1,3}\nDome Size         : {2,3}", GetVentConfiguration(), GetTubeLength(), GetDomeSize());
        }
    }
}
