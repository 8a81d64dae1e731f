/*
 * Performs elliptic-curve Diffie-Hellman on the secp521r1 curve with BouncyCastle and adds two
 * standalone string hashers. CreateSymmetricKey takes a private scalar from GenerateKeyPair and
 * the peer's encoded public point. It computes the shared x-coordinate and runs it through
 * HMAC-SHA256 to get a 32-byte key. CreateHmac and CreateSha256Hash hash UTF-8 strings, return
 * Base64 and share no state with the key methods.
 */
using System;
using System.Text;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace SmartApp.Core.Crypto
{
    public class DiffieHellmanProvider : IDiffieHellmanProvider
    {
        /// <summary>
        /// Returns the public key as the encoded curve point and the private key as the unsigned
        /// big-endian scalar D. The scalar can be shorter than 66 bytes when it has leading zero
        /// bytes; CreateSymmetricKey reads it back as a positive number.
        /// </summary>
        public (byte[], byte[]) GenerateKeyPair()
        {
            var ec = ECNamedCurveTable.GetByName("secp521r1");
            var domain = new ECDomainParameters(ec.Curve, ec.G, ec.N, ec.H, ec.GetSeed());
            var secureRandom = new SecureRandom();
            var keyParams = new ECKeyGenerationParameters(domain, secureRandom);
            var generator = new ECKeyPairGenerator("ECDSA");
            generator.Init(keyParams);
            var keyPair = generator.GenerateKeyPair();
            var privKeyParams = keyPair.Private as ECPrivateKeyParameters;
            var publicKeyEncoded = (keyPair.Public as ECPublicKeyParameters).Q.GetEncoded();

            var privateKey = privKeyParams.D.ToByteArrayUnsigned();

            return (publicKeyEncoded, privateKey);
        }

        public byte[] CreateSymmetricKey(byte[] privateKey, byte[] publicKey)
        {
            var ecdh = ECNamedCurveTable.GetByName("secp521r1");
            var ecdhCurve = new ECDomainParameters(ecdh.Curve, ecdh.G, ecdh.N, ecdh.H, ecdh.GetSeed());

            var receiverPublicKey = ecdhCurve.Curve.DecodePoint(publicKey);
            var receiverPrivateKey = new ECPrivateKeyParameters(new BigInteger(1, privateKey), ecdhCurve);

            var pubParam = new ECPublicKeyParameters(receiverPublicKey, ecdhCurve);
            var aKeyAgree = new ECDHBasicAgreement();
            aKeyAgree.Init(receiverPrivateKey);
            var secret = aKeyAgree.CalculateAgreement(pubParam);
            // Left-pads the secret to the field size, which is 66 bytes for 521 bits. Both parties
            // then feed identical bytes to the HMAC even when the value has leading zero bytes.
            var secBytes = BigIntegers.AsUnsignedByteArray(aKeyAgree.GetFieldSize(), secret);
            // The padded secret serves as both the HMAC key and the message, so the result depends
            // only on the shared secret. The output is 32 bytes.
            var hmac = new HMac(new Sha256Digest());
            hmac.Init(new KeyParameter(secBytes));
            var result = new byte[hmac.GetMacSize()];
            hmac.BlockUpdate(secBytes, 0, secBytes.Length);
            hmac.DoFinal(result, 0);
            return result;
        }

        /// <summary>
        /// Uses the UTF-8 bytes of the secret string directly as the HMAC key. The 32-byte tag
        /// comes back, like the hash below, as a 44-character Base64 string.
        /// </summary>
        public string CreateHmac(string sharedSecret, string data)
        {
            var key = Encoding.UTF8.GetBytes(sharedSecret);
            var content = Encoding.UTF8.GetBytes(data);
            var hmac = new HMac(new Sha256Digest());
            hmac.Init(new KeyParameter(key));
            var result = new byte[hmac.GetMacSize()];
            hmac.BlockUpdate(content, 0, content.Length);
            hmac.DoFinal(result, 0);
            return Convert.ToBase64String(result);
        }

        public string CreateSha256Hash(string data)
        {
            var content = Encoding.UTF8.GetBytes(data);
            var hash = new Sha256Digest();
            hash.BlockUpdate(content, 0, content.Length);
            var result = new byte[hash.GetDigestSize()];
            hash.DoFinal(result, 0);
            return Convert.ToBase64String(result);
        }
    }
}
