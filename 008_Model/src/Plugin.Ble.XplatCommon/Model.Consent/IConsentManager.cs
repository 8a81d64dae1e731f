/*
 * Consent manager contract: it keeps one IConsentContext, routes each ConsentState to a registered
 * IConsentHandler, and exposes async queries, persistence and requests for consent. It also has an
 * abort, a WillExit event and a scheduled-request entry point.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Model.Consent
{
    public interface IConsentManager
    {
        IConsentContext ConsentContextInstance { get; set; }

        IConsentHandler GetConsentHandlerForstate(ConsentState state);
        /// <summary>
        /// One handler is registered for every state in the sequence, so a single handler can cover
        /// several states.
        /// </summary>
        void RegisterConsentHandlerForStates(IConsentHandler handler, IEnumerable<ConsentState> states);
        Task<ConsentInfo> GetLatestConsentAsync();

        bool IsConsentScheduled { get; }

        Task<ConsentInfo> GetUserConsentAsync();

        Task<ConsentInfo> GetUserConsentStatusAsync();

        Task GiveConsentAsync(ConsentResponse result);


        Task<ConsentResult> PersistUserConsent(ConsentResponse context);
        /// <summary>
        /// requestInitiatedByUser defaults to true when callers omit it.
        /// </summary>
        Task<ConsentResult> RequestConsentAsync(ConsentState state, bool requestInitiatedByUser = true);
        void AbortConsentFlow();

        void UpdateNotificationsCount(ConsentResult result);
        event EventHandler WillExit;
        void BeginScheduledConsentRequest();
    }
}
