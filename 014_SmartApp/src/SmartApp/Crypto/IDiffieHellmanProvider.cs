using System;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;

namespace SmartApp.Core.Crypto
{
    /// <summary>
    /// Provides Diffie Hellman key agreement.
    /// </summary>
    public interface IDiffieHellmanProvider
    {
        /// <summary>
        /// Generates the key pair.
        /// </summary>
        /// <returns>The key pair <c>(Private, Public)</c>.<see cref="ValueTuple"/></returns>
        (byte [] , byte []) GenerateKeyPair();

        /// <summary>
        /// Creates the symmetric key from DH.
        /// </summary>
        /// <returns>The symmetric key from DH.</returns>
        /// <param name="privateKey">Device's private key.</param>
        /// <param name="publicKey">Client's public key.</param>
        byte [] CreateSymmetricKey(byte [] privateKey, byte [] publicKey);
    }
}
