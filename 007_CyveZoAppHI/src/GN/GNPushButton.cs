/*
 * Renders the first payload byte as a decimal number, or "None" when no data is held.
 */
using System.Linq;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNPushButton : PlatformProperty
    {
        public override string ToString()
        {
            if (Data == null || Data.Length == 0)
            {
                return "None";
            }
            return Data.First().ToString();
        }
    }
}
