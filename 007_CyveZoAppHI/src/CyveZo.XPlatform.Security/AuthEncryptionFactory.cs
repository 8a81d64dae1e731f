using System;
using System.Linq;
using System.Security.Cryptography;
using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.Security
{
    /// <summary>
    /// Encrypts the messages of one direction and decrypts those of the other.
    /// </summary>
    public interface IMessageEncryption
    {
        byte[] Encrypt(byte[] data);
        byte[] Decrypt(byte[] data);
    }

    public class AuthEncryptionFactory
    {
        /// <summary>
        /// The keys and counters are used as they stand when each message is handled: the caller fills them when
        /// the session keys are known.
        /// </summary>
        public IMessageEncryption CreateEncryptionInstance(byte[] encryptionKey, byte[] encryptionCounter, byte[] decryptionKey,
            byte[] decryptionCounter, bool noMic, ILogger logger)
        {
            return new AuthEncryption(encryptionKey, encryptionCounter, decryptionKey, decryptionCounter, noMic, logger);
        }

        /// <summary>
        /// AES-128 in counter mode. Each direction has its own key and counter; the counter (bytes 12 to 15, big endian)
        /// goes on from message to message, so both ends stay in step. With the message integrity check each message
        /// carries 4 more bytes: the start of HMAC-SHA256(key, counter at the start of the message | ciphertext).
        /// </summary>
        private class AuthEncryption : IMessageEncryption
        {
            private const int MicLength = 4;
            private readonly byte[] encryptionKey, encryptionCounter, decryptionKey, decryptionCounter;
            private readonly bool noMic;
            private readonly ILogger logger;

            public AuthEncryption(byte[] encryptionKey, byte[] encryptionCounter, byte[] decryptionKey, byte[] decryptionCounter, bool noMic, ILogger logger)
            {
                this.encryptionKey = encryptionKey;
                this.encryptionCounter = encryptionCounter;
                this.decryptionKey = decryptionKey;
                this.decryptionCounter = decryptionCounter;
                this.noMic = noMic;
                this.logger = logger;
            }

            public byte[] Encrypt(byte[] data)
            {
                lock (encryptionCounter)
                {
                    var counter = (byte[])encryptionCounter.Clone();
                    var cipher = Transform(encryptionKey, encryptionCounter, data);
                    return noMic ? cipher : cipher.Concat(Mic(encryptionKey, counter, cipher)).ToArray();
                }
            }

            public byte[] Decrypt(byte[] data)
            {
                lock (decryptionCounter)
                {
                    var cipher = noMic ? data : data.Take(data.Length - MicLength).ToArray();
                    if (!noMic && !Mic(decryptionKey, decryptionCounter, cipher).SequenceEqual(data.Skip(cipher.Length)))
                    {
                        logger?.Warn("Message integrity check failed");
                        throw new CryptographicException("Message integrity check failed");
                    }
                    return Transform(decryptionKey, decryptionCounter, cipher);
                }
            }

            private static byte[] Transform(byte[] key, byte[] counter, byte[] data)
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    var result = new byte[data.Length];
                    for (int block = 0; block < data.Length; block += 16)
                    {
                        var keyStream = aes.EncryptEcb(counter, PaddingMode.None);
                        for (int i = block; i < Math.Min(block + 16, data.Length); i++)
                        {
                            result[i] = (byte)(data[i] ^ keyStream[i - block]);
                        }
                        Increment(counter);
                    }
                    return result;
                }
            }

            private static void Increment(byte[] counter)
            {
                for (int i = 15; i >= 12 && ++counter[i] == 0; i--)
                {
                }
            }

            private static byte[] Mic(byte[] key, byte[] counter, byte[] cipher)
            {
                using (var hmac = new HMACSHA256(key))
                {
                    return hmac.ComputeHash(counter.Concat(cipher).ToArray()).Take(MicLength).ToArray();
                }
            }
        }
    }
}
