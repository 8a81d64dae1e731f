/*
 * Decodes a brand id and a receiver configuration from the first two bytes of the property data
 * and renders both as labelled text. Both getters return 0 when their byte is missing, and
 * ToString reads them through the same getters.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNDevInfoBrandID : PlatformProperty
    {
        public GNDevInfoBrandID() { }

        public byte GetBrandId()
        {
            if (Data != null && Data.Length >= 1)
                return Data[0];
            return 0;
        }

        public int GetReceiverConfiguration()
        {
            // The stored byte is one higher than the configuration number: raw 0 gives -1, shown
            // as Unknown, and raw 3 gives 2. With fewer than two bytes the result is 0, the same
            // as raw 1.
            if (Data != null && Data.Length >= 2)
                return Data[1] - 1;
            return 0;
        }

        public override string ToString()
        {
            var brandStr = "";
            // Ids 0 to 5 get a brand name and any other id is Unknown; missing data reads as id 0
            // and so gets the first name.
            switch (GetBrandId())
            {
                case 0x00:
                    brandStr = "GNHearing";
                    break;
                case 0x01:
                    brandStr = "CyveZo";
                    break;
                case 0x02:
                    brandStr = "Obrirex";
                    break;
                case 0x03:
                    brandStr = "Fenvora";
                    break;
                case 0x04:
                    brandStr = "CallanoCbas";
                    break;
                case 0x05:
                    brandStr = "CallanoCil";
                    break;
                default:
                    brandStr = "Unknown";
                    break;
            }

            var receiverStr = "";
            switch (GetReceiverConfiguration())
            {
                case -1:
                    receiverStr = "Unknown";
                    break;
                case 0:
                    receiverStr = "NormalPowerClosed";
                    break;
                case 1:
                    receiverStr = "NormalPowerOpen";
                    break;
                case 2:
                    receiverStr = "HighPowerOpen";
                    break;
                case 3:
                    receiverStr = "HighPowerClosed";
                    break;
                case 4:
                    receiverStr = "LowPowerLowNoiseClosed";
                    break;
                case 5:
                    receiverStr = "LowPowerLowNoiseOpen";
                    break;
                case 6:
                    receiverStr = "ExtendedBandWidthClosed";
                    break;
                case 7:
                    receiverStr = "ExtendedBandWidthOpen";
                    break;
                default:
                    receiverStr = "Unknown";
                    break;
            }

            // Gives two lines of number, dash and label; a receiver byte of 3, for example, ends
            // the text with "2 - HighPowerOpen".
            return GetBrandId() + " - " + brandStr + "\n" + GetReceiverConfiguration() + " - " + receiverStr;
        }
    }
}
