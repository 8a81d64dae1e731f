namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Client that requests a license.
    /// </summary>
    public enum ClientID
    {
        MobileApp,
        CloudAgentMobileSDK
    }
}
