/*
 * Encrypts and decrypts UTF-8 strings with AES-GCM through BouncyCastle, passing the ciphertext as
 * Base64 and the nonce and authentication tag as separate byte arrays. Decrypt takes the values
 * Encrypt returns and puts the tag back after the ciphertext.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using System.Linq;
using System.Security.Cryptography;

namespace SmartApp.Core.Crypto
{
    public class AesCryptoProvider : IAesCryptoProvider
    {
        public (string, byte[], byte[]) Encrypt(string plaintext, byte[] key)
        {
            // A fresh random 12-byte nonce on every call, because reusing a nonce with the same
            // key breaks GCM's guarantees.
            var nonce = new byte[12];
            RandomNumberGenerator.Fill(nonce);

            var payload = Encoding.UTF8.GetBytes(plaintext);

            // GCM writes the ciphertext followed by the 16-byte tag, so a 3-byte plaintext fills 3
            // + 16 = 19 bytes, which are then split into cipherText and tag.
            byte[] encryptedBytes = new byte[payload.Length + 16];

            var cipher = new GcmBlockCipher(new AesEngine());
            var parameters = new AeadParameters(new KeyParameter(key), 128, nonce);
            cipher.Init(true, parameters);
            var len = cipher.ProcessBytes(payload, 0, payload.Length, encryptedBytes, 0);
            cipher.DoFinal(encryptedBytes, len);

            var cipherText = new byte[payload.Length];
            var tag = new byte[16];

            Buffer.BlockCopy(encryptedBytes, 0, cipherText, 0, payload.Length);
            Buffer.BlockCopy(encryptedBytes, payload.Length, tag, 0, 16);

            return (Convert.ToBase64String(cipherText), nonce, tag);
        }

        public string Decrypt(string cipherText, byte[] key, byte[] tag, byte[] nonce, byte[] associatedData = null)
        {
            var payload = Convert.FromBase64String(cipherText);

            var decryptedBytes = new byte[payload.Length];

            var cipher = new GcmBlockCipher(new AesEngine());
            var parameters = new AeadParameters(new KeyParameter(key), tag.Length * 8, nonce, associatedData);
            cipher.Init(false, parameters);

            // BouncyCastle expects the tag at the end of its input; DoFinal throws
            // InvalidCipherTextException if the tag, key, nonce or associated data don't match.
            var temp = payload.Concat(tag).ToArray();
            var len = cipher.ProcessBytes(temp, 0, temp.Length, decryptedBytes, 0);
            cipher.DoFinal(decryptedBytes, len);

            return Encoding.UTF8.GetString(decryptedBytes);
        }
    }
}
