/*
 * Consent handler contract: each member takes the IConsentManager it acts for as its first
 * argument.
 */
using System.Threading.Tasks;

namespace Model.Consent
{
    public interface IConsentHandler
    {
        Task<ConsentResult> HandleConsentNeededAsync(IConsentManager mgr, ConsentState state);
        Task<ConsentResult> UserConsentRegistered(IConsentManager mgr, ConsentResponse context);
        void AbortConsentFlow(IConsentManager mgr);
    }
}
