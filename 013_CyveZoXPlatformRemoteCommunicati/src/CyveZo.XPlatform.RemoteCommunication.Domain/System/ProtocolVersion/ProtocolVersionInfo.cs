/*
 * An immutable pair of minimum and maximum protocol versions, set once in the constructor.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion
{
    /// <summary>
    /// A range of protocol versions.
    /// </summary>
    public class ProtocolVersionInfo
    {
        public ProtocolVersionInfo(int minimumVersion, int maximumVersion)
        {
            MinimumVersion = minimumVersion;
            MaximumVersion = maximumVersion;
        }

        public int MinimumVersion { get; }

        public int MaximumVersion { get; }

        /// <summary>
        /// Prints as minimum-maximum, e.g. "1-1" for new ProtocolVersionInfo(1, 1).
        /// </summary>
        public override string ToString() => $"{MinimumVersion}-{MaximumVersion}";
    }
}
