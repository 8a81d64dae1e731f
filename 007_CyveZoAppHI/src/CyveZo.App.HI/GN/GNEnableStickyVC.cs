/*
 * Holds a one-byte flag. It reads true only when the first byte is 1; any other byte, or no data,
 * reads false.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNEnableStickyVC : PlatformProperty
    {
        public GNEnableStickyVC() { }

        public bool GetStickyVC()
        {
            return Data != null && Data.Length != 0 && Data[0] == 1;
        }
        
        public async Task SetStickyVC(bool enable)
        {
            // Sends a single byte, 1 or 0, through the base Write.
            await Write(new[] { enable ? (byte)1 : (byte)0 });
        }

        public override string ToString()
        {
            return GetStickyVC().ToString();
        }
    }
}
