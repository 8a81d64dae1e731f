namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Processing status of a remote service request.
    /// </summary>
    public enum RSRStatus
    {
        Unknown
    }
}
