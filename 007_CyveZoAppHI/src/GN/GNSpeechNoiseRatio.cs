/*
 * Reads a two-byte speech-to-noise property, with byte 0 for this instrument and byte 1 for the
 * other. Any other length, or no data, makes both getters return 0, and ToString prints both
 * values right-aligned on two lines.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNSpeechNoiseRatio : PlatformProperty
    {

        public byte GetOwnSpeechNoiseRatio()
        {
            if (Data == null || Data.Length != 2)
            {
                return 0; // Data not in expected format
            }

            return Data[0];
        }

        public byte GetOtherSpeechNoiseRatio()
        {
            if (Data == null || Data.Length != 2)
            {
                return 0; // Data not in expected format
            }

            return Data[1];
        }

        public override string ToString()
        {
            return string.Format("Own   HI: {0,3}\nOther HI: {1,3}", GetOwnSpeechNoiseRatio(), GetOtherSpeechNoiseRatio());
        }
    }
}
