/*
 * Relies entirely on inherited PlatformProperty reading, writing and notification for its
 * characteristic.
 */
namespace CyveZo.App.HI.Lola
{
    using CyveZo.App.HI.Platform;

    public class LolaOperation : PlatformProperty
    {
        public LolaOperation()
            : base()
        {
        }
    }
}
