using System.Threading.Tasks;

namespace CyveZo.App.HI.GN
{
    public class GNStreamAttenuation : AttenuationProperty
    {
        /// <summary>
        /// Get the current stream attenuation
        /// </summary>
        public byte GetStreamAttenuation()
        {
            return GetAttenuation();
        }

        /// <summary>
        /// Set the current stream attenuation
        /// </summary>
        public async Task SetStreamAttenuation(byte attenuation)
        {
            await SetAttenuation(attenuation);
        }
    }
}
