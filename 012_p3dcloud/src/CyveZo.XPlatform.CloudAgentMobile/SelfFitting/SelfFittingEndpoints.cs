/*
 * Relative path that self-fitting packages are posted to.
 */
namespace CyveZo.XPlatform.CloudAgentMobile.SelfFitting
{
    internal class SelfFittingEndpoints
    {
        internal const string Fitting = "sfs/api/self/fitting";
    }
}
