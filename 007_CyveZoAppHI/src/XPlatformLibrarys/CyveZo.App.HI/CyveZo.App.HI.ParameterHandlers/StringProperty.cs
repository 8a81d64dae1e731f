/*
 * Treats a platform property as a string. Reading decodes Data as UTF-8 up to the first zero byte.
 * Writing encodes the string as UTF-8, sends one zero byte for an empty string, and passes null
 * through.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI
{
	public class StringProperty : PlatformProperty
	{
		public static string GetNetworkAddressFromBytes(byte[] bytes)
		{
			// For example, {0x0A,0xFF} gives "0A:FF".
			return BitConverter.ToString(bytes).Replace("-", ":");
		}

		public static string GetStringFromBytes(byte[] bytes)
		{
			// Null, empty or zero-led input returns "". For example, {0x41,0x42,0,0x43} decodes to
			// "AB".
			if (bytes != null && bytes.Length > 0 && bytes[0] != 0)
			{
				int maxLength = bytes.Length;
				for (int i = 1; i < bytes.Length; i++)
				{
					if (bytes[i] == 0)
					{
						maxLength = i;
						break;
					}
				}
				return UTF8Encoding.UTF8.GetString(bytes, 0, maxLength);
			}
			return "";
		}

		public virtual string GetString()
		{
			return GetStringFromBytes(Data);
		}

		public override string ToString()
		{
			return "\"" + GetString() + "\"";
		}

		public virtual async Task<string> ReadString()
		{
			await Read();
			return GetString();
		}

		public virtual async Task SetString(string str)
		{
			if (str == null)
			{
				await Write(null);
			}
			else if (str.Length == 0) // delete
			{
				await Write(new byte[1] { 0 });
			}
			else
			{
				await Write(UTF8Encoding.UTF8.GetBytes(str));
			}
		}
	}
}
