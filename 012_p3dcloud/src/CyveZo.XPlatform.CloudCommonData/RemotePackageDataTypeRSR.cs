namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Payload type of the package of a remote service request.
    /// </summary>
    public enum RemotePackageDataTypeRSR
    {
        Unknown
    }
}
