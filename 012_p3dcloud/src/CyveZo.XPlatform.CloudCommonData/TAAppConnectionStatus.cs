namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Connection status of a Tele-Audiology session.
    /// </summary>
    public enum TAAppConnectionStatus
    {
        Active,
        Failed,
        Paused,
        Stopped
    }

    /// <summary>
    /// Reason code why a Tele-Audiology connection event was rejected.
    /// </summary>
    public enum TAAppRejectedReasonCode
    {
        None
    }
}
