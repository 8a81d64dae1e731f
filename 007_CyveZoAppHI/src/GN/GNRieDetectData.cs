/*
 * Its text comes from the array's own ToString, which gives the array type name rather than the
 * byte contents.
 */
using Common.Logging;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNRieDetectData : PlatformProperty
    {
        public override string ToString()
        {
            return Data.ToString();
        }
    }
}
