/*
 * Submits a self-fitting package by creating one SelfFittingAgentMobile per call, awaiting its
 * result and disposing it before returning that result.
 */
using System.Threading.Tasks;

namespace CyveZo.XPlatform.CloudAgentMobile.SelfFitting
{
    public class SelfFittingAgent
    {
        public static async Task<bool> SubmitSelfFittingDataAsync(string packageContent)
        {          
            bool retVal = false;

            using (var selfFittingAgentMobile = new SelfFittingAgentMobile())
            {
                retVal =   await selfFittingAgentMobile.SubmitSelfFittingDataAsync(packageContent);
            }
            return retVal;
        }
    }
}
