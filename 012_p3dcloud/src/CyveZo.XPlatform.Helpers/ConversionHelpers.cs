using System;

namespace CyveZo.XPlatform.Helpers
{
    public static class ConversionHelpers
    {
        /// <summary>
        /// The bytes of a base64 text as the cloud packages carry them; no text gives no bytes.
        /// </summary>
        public static byte[] GetBytesFromBase64EncodedString(string base64EncodedString)
        {
            return string.IsNullOrEmpty(base64EncodedString) ? Array.Empty<byte>() : Convert.FromBase64String(base64EncodedString);
        }
    }
}
