/*
 * Computes Base64-encoded SHA-256 hashes and HMAC-SHA256 codes over UTF-8 text with BouncyCastle.
 * Each call builds its own digest object, so the two static methods share no state.
 */
using System;
using System.Text;

using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Digests;

namespace SmartApp.Core.Crypto
{
    public class Sha256Provider
    {
        public static string CreateHmac(string sharedSecret, string data)
        {
            var keyByte = Encoding.UTF8.GetBytes(sharedSecret);
            var messageBytes = Encoding.UTF8.GetBytes(data);
            // The key is the UTF-8 bytes of sharedSecret. A null secret or null data makes
            // Encoding.GetBytes throw before any hashing starts.
            var hmacsha256 = new HMac(new Sha256Digest());
            hmacsha256.Init(new KeyParameter(keyByte));
            // GetMacSize is 32 for SHA-256, so the Base64 result is always 44 characters.
            var result = new byte[hmacsha256.GetMacSize()];
            hmacsha256.BlockUpdate(messageBytes, 0, messageBytes.Length);
            hmacsha256.DoFinal(result, 0);
            return Convert.ToBase64String(result);
        }

        public static string CreateSha256Hash(string data)
        {
            var byteData = Encoding.UTF8.GetBytes(data);
            var sha256 = new Sha256Digest();
            sha256.BlockUpdate(byteData, 0, byteData.Length);
            var result = new byte[sha256.GetDigestSize()];
            sha256.DoFinal(result, 0);
            return Convert.ToBase64String(result);
        }
    }
}
