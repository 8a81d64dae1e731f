namespace Model.Consent
{
    /// <summary>
    /// Enum indicating origins of the consent 
    /// </summary>
    public enum ConsentOrigin
    {
        Undefined = 0,

        /// <summary>
        /// Consent acquired via Fitting Software and should be persisted
        /// </summary>
        FittingSoftware = 1,
        
        /// <summary>
        /// Consent acquired from app directly - shouldn't be persisted, app should check Fitting Software instead
        /// </summary>
        App = 2
    }
}
