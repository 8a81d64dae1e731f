/*
 * Reads two flags from a 2-byte payload, where a nonzero byte 0 means RFT enabled and a nonzero
 * byte 1 means RFU enabled. Any other length reads both flags as false.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNRemoteCtrl : PlatformProperty
    {
        public bool GetRFTEnabled()
        {
            if (Data == null || Data.Length != 2)
            {
                return false; // Data not in expected format
            }

            return Data[0] != 0;
        }

        public bool GetRFUEnabled()
        {
            if (Data == null || Data.Length != 2)
            {
                return false; // Data not in expected format
            }

            return Data[1] != 0;
        }

        public override string ToString()
        {
            return string.Format("RFT Enabled: {0}, RFU Enabled: {1}", GetRFTEnabled(), GetRFUEnabled());
        }
    }
}
