using System.Threading.Tasks;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNProgramCategory : PlatformProperty
    {
        public GNProgramCategory() { }

        public byte GetProgramCategory()
        {
            if (Data != null && Data.Length > 0)
                return Data[0];
            return 0;
        }

        public async Task<int> ReadProgramCategory()
        {
            await Read();
            return GetProgramCategory();
        }

        public override string ToString()
        {
            string brandStr = "";
            switch (GetProgramCategory())
            {
                case 0x01:
                    brandStr = "No Device";
                    break;
                case 0xC8:
                    brandStr = "Telecoil";
                    break;
                case 0xC9:
                    brandStr = "SAS/BTB Streaming";
                    break;
                case 0xFF:
                    brandStr = "DAI/TSG";
                    break;
                default:
                    brandStr = "Unknown";
                    break;
            }

            return GetProgramCategory() + " - " + brandStr;
        }
    }
}
