/*
 * Shows the first payload byte as the unmute microphone attenuation, or 0 when no data is held,
 * right-aligned to three characters, such as "Microphone:   5".
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNUnmuteDefault : PlatformProperty
    {
        public byte GetUnmuteMicrophoneAttenuation()
        {
            if (Data == null || Data.Length == 0)
            {
                return 0;
            }
            return Data[0];
        }

        public override string ToString()
        {
            return string.Format("Microphone: {0,3}", GetUnmuteMicrophoneAttenuation());
        }
    }
}
