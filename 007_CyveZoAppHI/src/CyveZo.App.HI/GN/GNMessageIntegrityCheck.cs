/*
 * Works out the message integrity check mode from the low two bits of a security-capabilities
 * byte.
 */
namespace CyveZo.App.HI.GN
{
    public class GNMessageIntegrityCheck
    {
        private const uint MicBitmask = 3;

        public enum MicCompatibilityState
        {
            NotSupported = 0,
            BackwardsCompatible = 1,
            MicRequired = 2
        }

        public GNMessageIntegrityCheck(byte securityCapabilities)
        {
            // Only bits 0 and 1 count. For example 0x06 & 3 = 2 gives MicRequired, while a result
            // of 0 or 3 falls through to NotSupported.
            var micState = securityCapabilities & MicBitmask;

            if (micState == 1)
            {
                CompatibilityState = MicCompatibilityState.BackwardsCompatible;
            }
            else if(micState == 2)
            {
                CompatibilityState = MicCompatibilityState.MicRequired;
            }
            else
            {
                CompatibilityState = MicCompatibilityState.NotSupported;
            }
        }

        public MicCompatibilityState CompatibilityState { get; }

        /// <summary>
        /// True for both BackwardsCompatible and MicRequired.
        /// </summary>
        public bool MicEnabled => CompatibilityState != MicCompatibilityState.NotSupported;
    }
}
