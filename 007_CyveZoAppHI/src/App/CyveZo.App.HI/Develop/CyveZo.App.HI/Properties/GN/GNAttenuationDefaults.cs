/*
 * Returns the first two cached bytes as the default microphone and streamer attenuation, each 0
 * when the data is too short.
 */
namespace CyveZo.App.HI.GN
{
    using CyveZo.App.HI.Platform;

    public class GNAttenuationDefaults : PlatformProperty
    {
        public byte GetDefaultMicrophoneAttenuation()
        {
            if (this.Data != null
                && this.Data.Length > 0)
            {
                return this.Data[0];
            }
            else
            {
                return 0;
            }
        }

        public byte GetDefaultStreamerAttenuation()
        {
            if (this.Data != null
                && this.Data.Length > 1)
            {
                return this.Data[1];
            }
            else
            {
                return 0;
            }
        }

        public override string ToString()
        {
            return string.Format(
                $"Microphone: {{0,3}}\nStreamer  : {{1,3}}",
                this.GetDefaultMicrophoneAttenuation(),
                this.GetDefaultStreamerAttenuation());
        }
    }
}
