// Part of the simulated hearing instruments (a device, behind the Android Bluetooth stand-in): the instrument's side of
// the trusted bond. It hands out a challenge, derives the keys the app derives from it (the app base key it shares with
// the app, the passcode, its own ECDH key, the shared key of an earlier bond), checks the app's authentication and then
// decrypts what the app sends and encrypts what it answers, with AES-128 in counter mode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Simulation
{
    internal class InstrumentSecurity
    {
        private const byte Success = 0x00, AuthNotAccepted = 0x13, SharedIndexNotSupported = 0x14;
        private readonly byte[] _baseKey;
        private readonly byte[] _capabilities;
        private readonly ECDiffieHellman _key = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        private readonly Dictionary<byte, byte[]> _sharedKeys = new Dictionary<byte, byte[]>();
        private byte[] _challenge = new byte[36];
        private Session _fromApp, _toApp;

        public InstrumentSecurity(byte[] baseKey, byte[] capabilities)
        {
            _baseKey = baseKey;
            _capabilities = capabilities;
            var point = _key.ExportParameters(false).Q;
            PublicKey = point.X.Concat(point.Y).ToArray();
        }

        public byte[] PublicKey { get; }
        public bool Trusted { get; private set; }
        public byte SharedIndex { get; private set; }

        public byte[] NewChallenge()
        {
            _challenge = RandomNumberGenerator.GetBytes(36);
            return (byte[])_challenge.Clone();
        }

        public void Reset()
        {
            Trusted = false;
        }

        /// <summary>Checks [00 00 04 00 connect type, shared index] + encrypted "APP says hi " (+ the app's public key).</summary>
        public byte Authenticate(byte[] auth, string passcode)
        {
            var identity = _challenge.Take(20).ToArray();
            var hiKey = _capabilities[0] == 1 ? Sha(identity, _baseKey) : Sha(_baseKey, identity);
            var secret = Sha(hiKey, _challenge.Skip(20).Take(16).ToArray());
            if (passcode != null)
            {
                secret = Sha(secret, Sha(identity, Encoding.UTF8.GetBytes(passcode)));
            }
            var publicKeyLength = (_capabilities[2] & 1) != 0 ? 64 : 0;
            if (publicKeyLength > 0)
            {
                var appKey = auth.Skip(auth.Length - 64).ToArray();
                using var app = ECDiffieHellman.Create(new ECParameters
                {
                    Curve = ECCurve.NamedCurves.nistP256,
                    Q = new ECPoint { X = appKey.Take(32).ToArray(), Y = appKey.Skip(32).ToArray() }
                });
                secret = Sha(secret, _key.DeriveRawSecretAgreement(app.PublicKey).SkipWhile(b => b == 0).ToArray());
            }
            if (auth[4] == 2)
            {
                if (!_sharedKeys.TryGetValue(auth[5], out var shared))
                {
                    return SharedIndexNotSupported;
                }
                secret = Sha(secret, shared.Take(16).ToArray());
            }

            var fromApp = new Session(Sha(secret, Encoding.UTF8.GetBytes("appsession")));
            var hello = fromApp.Transform(auth.Skip(6).Take(auth.Length - 6 - publicKeyLength).ToArray());
            if (Encoding.UTF8.GetString(hello) != "APP says hi ")
            {
                return AuthNotAccepted;
            }

            _fromApp = fromApp;
            _toApp = new Session(Sha(secret, Encoding.UTF8.GetBytes("hisession ")));
            if (auth[4] == 2)
            {
                SharedIndex = auth[5];
            }
            else
            {
                SharedIndex = (byte)(_sharedKeys.Count + 1);
                _sharedKeys[SharedIndex] = Sha(secret, Encoding.UTF8.GetBytes("appSharedBaseKey"));
            }
            Trusted = true;
            return Success;
        }

        public byte[] Decrypt(byte[] data) => _fromApp.Transform(data);

        public byte[] Encrypt(byte[] data) => _toApp.Transform(data);

        private static byte[] Sha(byte[] first, byte[] second) => SHA256.HashData(first.Concat(second).ToArray());

        /// <summary>One direction: key from bytes 0 to 15 of the session value, counter from 16 to 31, starting at 1.</summary>
        private class Session
        {
            private readonly Aes _aes = Aes.Create();
            private readonly byte[] _counter;

            public Session(byte[] value)
            {
                _aes.Key = value.Take(16).ToArray();
                _counter = value.Skip(16).Take(16).ToArray();
                _counter[12] = 0;
                _counter[13] = 0;
                _counter[14] = 0;
                _counter[15] = 1;
            }

            public byte[] Transform(byte[] data)
            {
                lock (_counter)
                {
                    var result = new byte[data.Length];
                    for (int block = 0; block < data.Length; block += 16)
                    {
                        var keyStream = _aes.EncryptEcb(_counter, PaddingMode.None);
                        for (int i = block; i < Math.Min(block + 16, data.Length); i++)
                        {
                            result[i] = (byte)(data[i] ^ keyStream[i - block]);
                        }
                        for (int i = 15; i >= 12 && ++_counter[i] == 0; i--)
                        {
                        }
                    }
                    return result;
                }
            }
        }
    }
}
