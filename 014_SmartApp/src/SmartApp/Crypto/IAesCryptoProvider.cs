namespace SmartApp.Core.Crypto
{
    /// <summary>
    /// Provides Authenticed Encryption with Associated Data (AEAD).
    /// </summary>
    public interface IAesCryptoProvider
    {
        /// <summary>
        /// Decrypts the specified buffer encrypted with AES 256 GCM.
        /// </summary>
        /// <param name="cipherText">Cipher text encoded base64.</param>
        /// <param name="key">AES key generated with Diffie Hellman.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="nonce">Nonce (Number used once).</param>
        /// <param name="associatedData">Optional Associated Data</param>
        /// <returns>The decrypted string.</returns>
        string Decrypt(string cipherText,
                       byte[] key,
                       byte[] tag,
                       byte[] nonce,
                       byte[] associatedData = null);
    }
}
