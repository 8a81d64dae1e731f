/*
 * Uses only inherited PlatformProperty behavior for its characteristic; adds no members.
 */
namespace CyveZo.App.HI.Lola
{
    using CyveZo.App.HI.Platform;

    public class LolaInfo : PlatformProperty
    {
        public LolaInfo()
            : base()
        {
        }
    }
}
