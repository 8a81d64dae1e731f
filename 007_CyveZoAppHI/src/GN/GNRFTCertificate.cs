/*
 * Its text form is a fixed label that does not depend on its data.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNRFTCertificate : PlatformProperty
    {
        public override string ToString()
        {
            return "The RFT Certificate";
        }
    }
}
