namespace SmartApp.Core.Enumerations
{
    /// <summary>
    /// The type of user account.
    /// </summary>
    public enum AccountType
    {
        Unknown,
        // A callano implant recipient.
        Recipient,
        // For primary caregivers.
        Carer,
        // For healthcare professionals.
        Professional
    }
}
