/*
 * Reads and writes a single LED value held in the first byte of the property data.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNLed : PlatformProperty
    {
        public GNLed() { }

        public byte GetLed()
        {
            if (Data != null && Data.Length > 0)
                return Data[0];
            return 0;
        }

        public async Task SetLed(byte led)
        {
            // Sized to the characteristic's declared size, or one byte if unknown; bytes after the
            // first stay zero.
            var data = new byte[platform.ServerDescription.LookupCharacteristicsByUUID(UUID)?.Size ?? 1];

            data[0] = led;
            await Write(data);
        }

        public override string ToString()
        {
            return GetLed().ToString();
        }
    }
}
