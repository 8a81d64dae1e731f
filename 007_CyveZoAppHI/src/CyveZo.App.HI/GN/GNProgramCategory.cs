/*
 * Exposes the first data byte as a program category, with a read-then-get helper and a labelled
 * text form.
 */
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
            // Refreshes Data from the device first, so the returned byte is current; with no data
            // the result is 0.
            await Read();
            return GetProgramCategory();
        }

        public override string ToString()
        {
            string categoryStr = "";
            // Four category values get a label and everything else, including 0 from missing data,
            // is Unknown; 0xC8, for example, prints "200 - Telecoil".
            switch (GetProgramCategory())
            {
                case 0x01:
                    categoryStr = "No Device";
                    break;
                case 0xC8:
                    categoryStr = "Telecoil";
                    break;
                case 0xC9:
                    categoryStr = "SAS/BTB Streaming";
                    break;
                case 0xFF:
                    categoryStr = "DAI/TSG";
                    break;
                default:
                    categoryStr = "Unknown";
                    break;
            }

            return GetProgramCategory() + " - " + categoryStr;
        }
    }
}
