using System;
using System.Security.Cryptography;
using System.Text;

namespace Callano.Bas.Analytics.Apis.Common.Services
{
    /// <summary>
    /// Obfuscates personal identifiers before they leave the device.
    /// </summary>
    public static class ObfuscateServiceSha256
    {
        /// <summary>
        /// Returns the SHA256 hash of the value as 64 lowercase hexadecimal characters, or null for null.
        /// </summary>
        public static string Obfuscate(string value)
        {
            if (value == null)
            {
                return null;
            }

            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
        }
    }
}
