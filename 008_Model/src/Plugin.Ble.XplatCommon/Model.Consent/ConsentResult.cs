namespace Model.Consent
{
    public enum ConsentResult
    {
        Unhandled,
        CancelledByUser,

        /// <summary>
        /// Consent was given by the user and persisted in local storage 
        /// </summary>
        ConsentGivenByUser,

        /// <summary>
        /// Consent was denied by a user for a new ConsentVersion and persisted in local storage 
        /// </summary>
        ConsentDeniedByUser,

        /// <summary>
        /// Consent for a new consent version was given by the user and persisted in local storage.
        /// </summary>
        ConsentReGivenByUser,

        /// <summary>
        /// Consent for a new consent version withdrawn by the user.
        /// </summary>
        ConsentWithdrawnByUser,

        ConsentError,
        ConsentWebError,

        /// <summary>
        /// Consent for a new version give, but the user need to be registered
        /// </summary>
        ConsentReGivenByUserNeedRegistration,
        ConsentReGivenAfterExpired,
        ConsentReGivenAfterNewVersion,
        ConsentWaitingForUserInput,
    }
}
