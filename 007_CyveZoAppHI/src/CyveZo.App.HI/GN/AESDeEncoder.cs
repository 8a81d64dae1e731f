/*
 * A message encryptor whose session keys come from ECDH on the secp256r1 curve.
 * GenerateParameters, GenerateKeys and GetPublicKey produce a local key pair and its public point;
 * ComputeSharedSecret combines a peer's point with the private key. SetKeys fills four fixed
 * 16-byte buffers in place; these are the same buffers handed to the factory in the constructor.
 * Encrypt and Decrypt delegate to the instance the factory created, reporting to an optional
 * DebugHook.
 */
namespace CyveZo.App.HI
{
    using System;
    using System.Security.Cryptography;

    using CyveZo.XPlatform.Logging;
    using CyveZo.XPlatform.Security;

    using Org.BouncyCastle.Asn1.Sec;
    using Org.BouncyCastle.Asn1.X9;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.Math.EC;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;

    public class AESDeEncoder : IDeEncoder
    {
        private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<AESDeEncoder>();

        internal static readonly byte[][] AppBaseKeys = new byte[][]
        {
            new byte[32]
        };

        internal static readonly byte[][] AppBaseKeys_2 = new byte[][]
        {
            new byte[32]
        };

        private readonly IMessageEncryption _dataEncryptor;
        private byte[] baseKey;

        private const string ECDHCurveType = "secp256r1";

        private readonly byte[] _decryptionKey = new byte[16];
        private readonly byte[] _decryptionCounter = new byte[16];
        private readonly byte[] _encryptionKey = new byte[16];
        private readonly byte[] _encryptionCounter = new byte[16];

        private readonly AuthEncryptionFactory _authEncryptionFactory = new AuthEncryptionFactory();

        /// <summary>
        /// The buffers are still unfilled here; SetKeys later overwrites their contents but never
        /// replaces the arrays themselves.
        /// </summary>
        public AESDeEncoder(byte[] key, bool useMic)
        {
            baseKey = key;
            _dataEncryptor = _authEncryptionFactory.CreateEncryptionInstance(_encryptionKey, _encryptionCounter, _decryptionKey, _decryptionCounter, !useMic, null);
        }

        /// <summary>
        /// A key passed to the constructor always wins. Otherwise version 1 picks AppBaseKeys[0]
        /// and any other version, e.g. 2, picks AppBaseKeys_2[0]. Index is used only when forwarded
        /// to DebugHook, which may substitute the table key.
        /// </summary>
        public byte[] GetAppBaseKey(int version, int index)
        {
            var key = baseKey;
            if (key == null)
            {
                key = version == 1 ? AppBaseKeys[0] : AppBaseKeys_2[0];
                if (DebugHook != null)
                    key = DebugHook.AppKey(version, index, key);
            }
            return key;
        }

        public IHIPlatformDebugHook DebugHook { get; set; }

        public static ECDomainParameters GenerateParameters()
        {
            var eCParams = SecNamedCurves.GetByName(ECDHCurveType);
            return new ECDomainParameters(eCParams.Curve, eCParams.G, eCParams.N, eCParams.H, eCParams.GetSeed());
        }

        public static byte[] GetPublicKey(AsymmetricCipherKeyPair keyPair)
        {
            // Returns only the encoded point bits of the SubjectPublicKeyInfo, without the
            // algorithm identifier.
            return SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keyPair.Public).PublicKeyData.GetBytes();
        }


        public static AsymmetricCipherKeyPair GenerateKeys(ECDomainParameters parameters)
        {
            var generator = GeneratorUtilities.GetKeyPairGenerator("ECDH");

            var ecdhKeyGenerationParameter = new ECKeyGenerationParameters(parameters, new SecureRandom());

            generator.Init(ecdhKeyGenerationParameter);
            return generator.GenerateKeyPair();

        }

        /// <summary>
        /// The peer key must be the raw point bytes without a format prefix, X followed by Y; 64
        /// bytes for this curve. A wrong length or an off-curve point fails in DecodePoint.
        /// </summary>
        public static byte[] ComputeSharedSecret(byte[] key, AsymmetricKeyParameter bPrivateKey, ECDomainParameters internalParameters)
        {
            // value of key[00] is to short form key
            var keyCopyTemp = new byte[key.Length + 1];
            // 0x04 is the SEC1 uncompressed-point marker that DecodePoint needs to read the bytes
            // as a full point.
            keyCopyTemp[0] = 4;//0x04
            Array.Copy(key, 0, keyCopyTemp, 1, key.Length);

            var otherKeyParams = new ECPublicKeyParameters(internalParameters.Curve.DecodePoint(keyCopyTemp), internalParameters);
            var basicAgreement = AgreementUtilities.GetBasicAgreement("ECDH");
            basicAgreement.Init(bPrivateKey);
            var agreement = basicAgreement.CalculateAgreement(otherKeyParams);
            // Unsigned conversion drops leading zero bytes, so a secret whose top byte is zero
            // comes back shorter than 32 bytes.
            return agreement.ToByteArrayUnsigned();
        }


        /// <summary>
        /// Both inputs need at least 32 bytes: bytes 0–15 become the key and 16–31 the counter.
        /// Shorter arrays make Array.Copy throw.
        /// </summary>
        public void SetKeys(byte[] decryptKey, byte[] encryptKey, bool resetCounters = true)
        {
            Array.Copy(encryptKey, 0, _encryptionKey, 0, 16);
            Array.Copy(encryptKey, 16, _encryptionCounter, 0, 16);

            // Resetting replaces the counter's last four bytes with big-endian 1 (00 00 00 01),
            // leaving bytes 0–11 from the supplied key.
            if (resetCounters)
            {
                _encryptionCounter[12] = 0;
                _encryptionCounter[13] = 0;
                _encryptionCounter[14] = 0;
                _encryptionCounter[15] = 1;
            }

            Array.Copy(decryptKey, 0, _decryptionKey, 0, 16);
            Array.Copy(decryptKey, 16, _decryptionCounter, 0, 16);

            if (resetCounters)
            {
                _decryptionCounter[12] = 0;
                _decryptionCounter[13] = 0;
                _decryptionCounter[14] = 0;
                _decryptionCounter[15] = 1;
            }
        }

        public byte[] Encrypt(byte[] data)
        {
            // The clone gives the hook the input as it was before the call, even if the encryptor
            // alters the array.
            var debugData = DebugHook != null ? (byte[])data.Clone() : null;
            var result = _dataEncryptor.Encrypt(data);
            DebugHook?.Encrypt(debugData, result);
            return result;
        }

        public byte[] Decrypt(byte[] data)
        {
            var debugData = DebugHook != null ? (byte[])data.Clone() : null;
            var result = _dataEncryptor.Decrypt(data);
            DebugHook?.Decrypt(debugData, result);
            return result;
        }

        /// <summary>
        /// Forwards every message to the class logger at Trace, whatever level it receives.
        /// </summary>
        private class MicLogger : LoggerBase
        {
            public MicLogger(LogLevel logLevel) : base(logLevel)
            {
            }   

            public override void WriteLog(LogLevel logLevel, string message)
            {
                logger.Trace(message);
            }

            public override void WriteLog(LogLevel logLevel, Exception ex, string message)
            {
                logger.Trace(ex, message);
            }
        }

    }
}
