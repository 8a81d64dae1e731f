namespace Model.Consent
{
    /// <summary>
    /// Consent states
    /// </summary>
    public enum ConsentState
    {
        /// <summary>
        /// Unknown state
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Expired from fitting software
        /// </summary>
        Expired = 1,

        /// <summary>
        /// Available new version from fitting software asking for update
        /// </summary>
        NewVersionAvailable = 2,

        /// <summary>
        /// Withdrawn from fitting software
        /// </summary>
        Withdrawn = 3,

        /// <summary>
        /// Default state from fitting - before any contact from app
        /// </summary>
        NotFound = 4,

        Denied = 5,
        
        /// <summary>
        /// There is a trigger in App/Backend which is to ask for consent again.
        /// </summary>
        Update = 12,

        /// <summary>
        /// Not found state that was forced.
        /// </summary>
        ForceNotFound = 13, // force user prompt

        WidthdrawnNoRegistration = 14
    }
}
