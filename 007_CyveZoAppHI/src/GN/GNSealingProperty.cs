/*
 * Sealing reads as true only when the first payload byte is exactly 0x01; missing data or any
 * other value gives false.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNSealingProperty : PlatformProperty
    {
        public bool GetSealing()
        {
            if (Data == null || Data.Length == 0)
            {
                return false;
            }
            return Data[0] == 0x01;
        }

        public override string ToString()
        {
            return GetSealing().ToString();
        }
    } // class
}
