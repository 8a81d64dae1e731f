/*
 * Derives keys by chaining SHA-256 hashes into a 32-byte common secret. UpdateChallenge seeds the
 * secret from a challenge and an app base key. SetPasscode, SetHIPublicKey and SetSharedAppKey
 * each replace the secret with the hash of the secret plus new material, so the order of these
 * calls changes the result. GenerateKeys derives the app session, HI session and shared app keys
 * from the secret and passes the two session keys to the encoder. GenerateAuth builds the
 * authentication message.
 */
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;

namespace CyveZo.App.HI
{
	internal class P6TrustKeyHandler
	{
		Sha256Digest shaDigest;

		byte[] hikey;
		byte[] commonSecret;
		byte[] sharedAppKey;
		byte[] appSession;
		byte[] hiSession;
		byte[] publicDHKey;
		byte[] dhkey;

		ushort version;
		ushort index;

		/// <summary>
		/// These fixed labels are hashed with the common secret so that each derived key differs
		/// from the others.
		/// </summary>
		static readonly byte[] appSessionString = Encoding.UTF8.GetBytes("appsession");
		static readonly byte[] hiSessionString = Encoding.UTF8.GetBytes("hisession ");

		static readonly byte[] sharedAppKeyString = Encoding.UTF8.GetBytes("appSharedBaseKey");

		internal byte[] SharedAppKey { get { return sharedAppKey; } }

		internal P6TrustKeyHandler(ushort version, ushort index)
		{
			shaDigest = new Sha256Digest();

			hikey = new byte[shaDigest.GetDigestSize()];
			commonSecret = new byte[shaDigest.GetDigestSize()];
			appSession = new byte[shaDigest.GetDigestSize()];
			hiSession = new byte[shaDigest.GetDigestSize()];
			sharedAppKey = new byte[shaDigest.GetDigestSize()];

			this.version = version;
			this.index = index;
		}

		internal void UpdateChallenge(byte[] challenge, IDeEncoder coder)
		{
			byte[] keyTable = coder.GetAppBaseKey(version, index);
			// Version 1 hashes the challenge's first 20 bytes before the base key, while other
			// versions hash the base key first, so the same inputs give a different hikey.
			if (version == 1)
			{
				shaDigest.BlockUpdate(challenge, 0, 20);
				shaDigest.BlockUpdate(keyTable, 0, keyTable.Length);
			}
			else
			{
				shaDigest.BlockUpdate(keyTable, 0, keyTable.Length);
				shaDigest.BlockUpdate(challenge, 0, 20);
			}
			shaDigest.DoFinal(hikey, 0);
			if (coder.DebugHook != null)
			{
				hikey = coder.DebugHook.HIIDTransform(hikey);
			}
			shaDigest.Reset();

			shaDigest.BlockUpdate(hikey, 0, hikey.Length);
			// Bytes 20 through 35 of the challenge are mixed in here, so the challenge is read up
			// to its 36th byte.
			shaDigest.BlockUpdate(challenge, 20, 16);

			shaDigest.DoFinal(commonSecret, 0);
		}

		internal void SetPasscode(byte[] hiid, string passcode)
		{
			// The passcode key is SHA-256 over hiid followed by the UTF-8 passcode. It is then
			// folded into commonSecret.
			byte[] newKey = new byte[32];

			byte[] passcodeByte = Encoding.UTF8.GetBytes(passcode);
			Sha256Digest sha = new Sha256Digest();
			sha.BlockUpdate(hiid, 0, hiid.Length);
			sha.BlockUpdate(passcodeByte, 0, passcodeByte.Length);
			sha.DoFinal(newKey, 0);

			shaDigest.Reset();
			shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
			shaDigest.BlockUpdate(newKey, 0, newKey.Length);
			shaDigest.DoFinal(commonSecret, 0);
		}

		internal void SetHIPublicKey(byte[] publicKey)
		{
			// Each call makes a fresh local EC key pair. Its private half gives the shared secret
			// with the peer key, and its public half is kept for GenerateAuth.
			ECDomainParameters ec_parameters = AESDeEncoder.GenerateParameters();
			var aliceKeyPair = AESDeEncoder.GenerateKeys(ec_parameters);
			dhkey = AESDeEncoder.ComputeSharedSecret(publicKey, aliceKeyPair.Private, ec_parameters);
			publicDHKey = AESDeEncoder.GetPublicKey(aliceKeyPair);

			shaDigest.Reset();
			shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
			shaDigest.BlockUpdate(dhkey, 0, dhkey.Length);
			shaDigest.DoFinal(commonSecret, 0);
		}

		internal void GenerateKeys(IDeEncoder encoder)
		{
			shaDigest.Reset();
			shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
			shaDigest.BlockUpdate(appSessionString, 0, appSessionString.Length);
			shaDigest.DoFinal(appSession, 0);

			shaDigest.Reset();
			shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
			shaDigest.BlockUpdate(hiSessionString, 0, hiSessionString.Length);
			shaDigest.DoFinal(hiSession, 0);

			shaDigest.Reset();
			shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
			shaDigest.BlockUpdate(sharedAppKeyString, 0, sharedAppKeyString.Length);
			shaDigest.DoFinal(sharedAppKey, 0);

			encoder.SetKeys(hiSession, appSession, true);
		}

		internal void SetSharedAppKey(byte[] sharedAppKey)
		{
			shaDigest.Reset();
			shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
			// Only the first 16 bytes of the argument are hashed.
			shaDigest.BlockUpdate(sharedAppKey, 0, 16);
			shaDigest.DoFinal(commonSecret, 0);
		}

		internal byte[] GenerateAuth(IDeEncoder encoder, byte appConnectType, byte sharedAppIndex = 0)
		{
			byte[] encData = encoder.Encrypt(Encoding.UTF8.GetBytes("APP says hi "));
			// The first byte of the local public key is dropped, and without SetHIPublicKey no key
			// bytes are appended. Example: 16 encrypted bytes and a 65-byte key give 6 + 16 + 64 =
			// 86 bytes, with the key starting at offset 22.
			int publicKeyLength = (publicDHKey != null) ? (publicDHKey.Length - 1) : 0;
			byte[] header = new byte[] { 0, 0, 0x04, 0, appConnectType, sharedAppIndex };
			byte[] auth = new byte[encData.Length + header.Length + publicKeyLength];
			System.Array.Copy(header, 0, auth, 0, header.Length);
			System.Array.Copy(encData, 0, auth, header.Length, encData.Length);
			if (publicDHKey != null)
			{
				System.Array.Copy(publicDHKey, 1, auth, auth.Length - publicKeyLength, publicKeyLength);
			}
			return auth;
		}
	}
}
