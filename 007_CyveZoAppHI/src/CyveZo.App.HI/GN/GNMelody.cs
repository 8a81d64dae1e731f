/*
 * Reads and writes a single melody value held in the first byte of the property data.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNMelody : PlatformProperty
    {
        public GNMelody() { }

        public byte GetMelody()
        {
            if (Data != null && Data.Length > 0)
                return Data[0];
            return 0;
        }

        public async Task SetMelody(byte melody)
        {
            // Sized to the characteristic's declared size, or one byte if unknown; bytes after the
            // first stay zero.
            var data = new byte[platform.ServerDescription.LookupCharacteristicsByUUID(UUID)?.Size ?? 1];

            data[0] = melody;
            await Write(data);
        }

        public override string ToString()
        {
            return GetMelody().ToString();
        }
    }
}
