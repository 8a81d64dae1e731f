/*
 * Wraps the base attenuation value as a microphone attenuation and traces each change with the
 * device UUID.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;
using Common.Logging;

namespace CyveZo.App.HI.GN
{
    public class GNMicAttenuation : AttenuationProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNMicAttenuation>();

        public GNMicAttenuation() { }

        public byte GetMicrophoneAttenuation()
        {
            return GetAttenuation();
        }

        public async Task SetMicrophoneAttenuation(byte attenuation)
        {
            logger.Trace("Changing mic volume {0} on {1}", attenuation, platform.Device.UUID);
            await SetAttenuation(attenuation);
            // This trace runs only after SetAttenuation completes without throwing, so a missing
            // second entry marks a failed write.
            logger.Trace("Changed mic volume {0} on {1}", attenuation, platform.Device.UUID);
        }
    }
}
