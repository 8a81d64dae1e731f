/*
 * Implements IDeEncoder without transforming data. Setters do nothing and Encrypt and Decrypt
 * return their input.
 */
namespace CyveZo.App.HI
{
	internal class PassthroughDeEncoder : IDeEncoder
	{
		public void SetKeys(byte[] decryptKey, byte[] encryptKey, bool resetCounters)
		{
		}

		public void SetMic(byte[] mic)
		{
		}

		public byte[] Encrypt(byte[] data)
		{
			return data;
		}

		public byte[] Decrypt(byte[] data)
		{
			return data;
		}

		public byte[] GetAppBaseKey(int version, int index)
		{
			// Version 1 takes the first AppBaseKeys entry, and other versions take the first
			// AppBaseKeys_2 entry. The index argument is unused.
			if (version == 1)
				return AESDeEncoder.AppBaseKeys[0];
			return AESDeEncoder.AppBaseKeys_2[0];
		}

		public IHIPlatformDebugHook DebugHook { get; set; }
	}
}
