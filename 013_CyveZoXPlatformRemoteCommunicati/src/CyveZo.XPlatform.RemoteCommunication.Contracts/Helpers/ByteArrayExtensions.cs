/*
 * Hex-encodes bytes with no separators, e.g. {0x0A, 0xFF} gives "0AFF"; null gives an empty
 * string.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Helpers
{
    public static class ByteArrayExtensions
    {
        public static string ToHexString(this byte[] bytes)
        {
            return bytes == null ? string.Empty : BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
