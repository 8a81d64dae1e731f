/*
 * Carries its characteristic's bytes using only inherited PlatformProperty behavior, adding
 * nothing.
 */
namespace CyveZo.App.HI.Lola
{
    using CyveZo.App.HI.Platform;

    public class LolaCertificate : PlatformProperty
    {
        public LolaCertificate()
            : base()
        {
        }
    }
}
