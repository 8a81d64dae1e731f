namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion
{
    /// <summary>
    /// The protocol versions this library speaks.
    /// </summary>
    public static class SupportedProtocolVersion
    {
        public static ProtocolVersionInfo ProtocolVersion { get; } = new ProtocolVersionInfo(1, 1);
    }
}
