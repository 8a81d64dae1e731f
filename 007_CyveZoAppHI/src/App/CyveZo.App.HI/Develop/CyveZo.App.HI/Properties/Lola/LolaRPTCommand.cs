/*
 * Uses only inherited PlatformProperty behavior; declares nothing beyond a parameterless
 * constructor.
 */
namespace CyveZo.App.HI.Lola
{
    using CyveZo.App.HI.Platform;

    public class LolaRPTCommand : PlatformProperty
    {
        public LolaRPTCommand()
            : base()
        {
        }
    }
}
