/*
 * Exposes the first payload byte as a security status code, or 0 when no data is held.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNSecurityStatus : PlatformProperty
    {
        public byte GetSecurityStatus()
        {
            if (Data == null || Data.Length == 0)
            {
                return 0x00;
            }

            return Data[0];
        }

        public virtual bool IsPaired
        {
            get
            {
                byte status = GetSecurityStatus();
                // For example, status 2 counts as paired, while 0 and 1 count as unpaired, and so
                // does missing data because it reads as 0.
                return status != 0x00 && status != 0x01;
            }
        }

        public override string ToString()
        {
            return GetSecurityStatus().ToString() + " - " + (IsPaired ? "Paired" : "Unpaired");
        }
    }
}
