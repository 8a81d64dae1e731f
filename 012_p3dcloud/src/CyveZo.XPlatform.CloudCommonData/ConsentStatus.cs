namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// State of the user consent.
    /// </summary>
    public enum ConsentStatus
    {
        Accepted,
        Declined
    }
}
