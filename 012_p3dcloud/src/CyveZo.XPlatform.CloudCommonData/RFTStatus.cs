namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Status of a remote fine tuning.
    /// </summary>
    public enum RFTStatus
    {
        Accepted,
        Rejected
    }
}
