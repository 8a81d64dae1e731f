namespace Model
{
    /// <summary>
    /// defines the different reasons for discovery abort.
    /// </summary>
    public enum  DiscoveryAbortReason
    {
        NotAborted,
        TrustedBond,
        SecurityStatus,
        ProductInformation,
        Firmware,
        HearingSystemConfiguration,
        Disconnected,
        Timeout,
        Other
           
    }
}
