/*
 * Reads the side from the first byte: 0 means left and 1 means right.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNLeftRight : PlatformProperty
    {
        public GNLeftRight() { }

        public byte GetSide()
        {
            // Null or empty data gives 0, which then reads as the left side.
            if (Data != null && Data.Length > 0)
                return Data[0];
            return 0;
        }

        public virtual bool IsLeftSide
        {
            get
            {
                return GetSide() == 0;
            }
        }

        public virtual bool IsRightSide
        {
            get
            {
                return GetSide() == 1;
            }
        }

        public override string ToString()
        {
            // Any other byte prints as unknown, so a byte of 2 gives "2 - Unknown".
            return GetSide() + " - " + (IsLeftSide ? "Left" : (IsRightSide ? "Right" : "Unknown"));
        }
    }
}
