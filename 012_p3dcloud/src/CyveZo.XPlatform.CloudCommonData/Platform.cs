namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Operating system of the mobile device.
    /// </summary>
    public enum Platform
    {
        iOS,
        Android
    }
}
