/*
 * Encodes and decodes the binary payloads exchanged over the remote channel. UUIDs are 16 bytes
 * from Guid.ToByteArray, and integers are 4 bytes in host byte order via BitConverter. Strings are
 * a 4-byte UTF-8 byte count followed by the bytes, and lists are a 4-byte count followed by the
 * items. Every Deserialize method reads at a caller-owned position and advances it, so calls must
 * run in the same order as the matching Serialize writes. Reads that would run past the buffer
 * throw InvalidDataException, which the proxy handlers catch and log.
 */
namespace BLE.Remote 
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;

	internal class MarshallingUtility
	{
		internal static byte[] SerializeUUID(Guid uuid)
		{
			return uuid.ToByteArray();
		}

		/// <summary>
		/// Null and empty lists both encode as a single zero count, 4 bytes long.
		/// </summary>
		internal static byte[] SerializeUUIDList(List<Guid> uuids)
		{
			if (uuids == null || uuids.Count == 0)
			{
				return BitConverter.GetBytes(0);
			}

			var countBytes = BitConverter.GetBytes(uuids.Count);

			MemoryStream ms = new MemoryStream();
			ms.Write(countBytes, 0, countBytes.Length);
			foreach (var uuid in uuids)
			{
				var bytes = SerializeUUID(uuid);
				ms.Write(bytes, 0, bytes.Length);
			}

			return ms.ToArray();
		}

		/// <summary>
		/// The check compares position with data.Length - count rather than position + count with
		/// data.Length, so a huge count cannot overflow the sum. A negative count or position is
		/// also rejected.
		/// </summary>
		private static void EnsureAvailable(byte[] data, int position, int count)
		{
			if (data == null || position < 0 || count < 0 || position > data.Length - count)
			{
				throw new InvalidDataException("Message is shorter than its declared content");
			}
		}

		internal static Guid DeserializeUUID(byte[] data, ref int position)
		{
			EnsureAvailable(data, position, 16);
			byte[] bytes = new byte[16];
			Array.Copy(data, position, bytes, 0, bytes.Length);
			position += bytes.Length;
			return new Guid(bytes);
		}

		internal static List<Guid> DeserializeUUIDList(byte[] data, ref int position)
		{
			EnsureAvailable(data, position, 4);
			var length = BitConverter.ToInt32(data, position);
			position += 4;
			// Integer division bounds the count by what actually remains. For example, 40 bytes
			// left after the count allow at most 2 UUIDs, so a count of 3 is rejected before any
			// allocation.
			if (length < 0 || length > (data.Length - position) / 16)
			{
				throw new InvalidDataException("UUID list length exceeds the message size");
			}

			var result = new List<Guid>();
			for (var i = 0; i < length; i++)
			{
				var uuid = DeserializeUUID(data, ref position);
				result.Add(uuid);
			}

			return result;
		}

		/// <summary>
		/// The string is trimmed before encoding, so leading and trailing whitespace is lost. The
		/// length prefix counts UTF-8 bytes, not characters.
		/// </summary>
		internal static byte[] SerializeString(string text)
		{
			if (text == null)
			{
				text = "";
			}

			var trimmed = text.Trim();
			var lengthBytes = BitConverter.GetBytes(Encoding.UTF8.GetByteCount(trimmed));
			var textBytes = Encoding.UTF8.GetBytes(trimmed);

			var result = new byte[lengthBytes.Length + textBytes.Length];
			lengthBytes.CopyTo(result, 0);
			textBytes.CopyTo(result, 4);
			return result;
		}

		/// <summary>
		/// A length of zero or less yields an empty string and consumes only the 4-byte prefix.
		/// </summary>
		internal static string DeserializeString(byte[] data, ref int position)
		{
			EnsureAvailable(data, position, 4);
			var length = BitConverter.ToInt32(data, position);
			position += 4; //first 4 bytes are the length of the string
			if (length > 0)
			{
				EnsureAvailable(data, position, length);
				var bytes = new byte[length];
				Array.Copy(data, position, bytes, 0, length);
				position += length;

				return Encoding.UTF8.GetString(bytes, 0, length);
			}
			return "";
		}

		internal static byte[] SerializeDevice(IBLEDevice device)
		{
			MemoryStream ms = new MemoryStream();
			var bytes = SerializeString(device.Name);
			ms.Write(bytes, 0, bytes.Length);

			bytes = SerializeUUID(device.UUID);
			ms.Write(bytes, 0, bytes.Length);

			bytes = SerializeString(device.State.ToString());
			ms.Write(bytes, 0, bytes.Length);

			return ms.ToArray();
		}

		/// <summary>
		/// Accepts an existing instance, so DeserializeFoundDevice can fill its subclass with the
		/// shared fields.
		/// </summary>
		internal static DeviceInfo DeserializeDevice(byte[] data, ref int position, DeviceInfo di = null)
		{
			di = di ?? new DeviceInfo();
			di.Name = DeserializeString(data, ref position);
			di.UUID = DeserializeUUID(data, ref position);
			di.State = DeserializeString(data, ref position);
			return di;
		}

		internal static FoundDeviceInfo DeserializeFoundDevice(byte[] data, ref int position)
		{
			FoundDeviceInfo fdi = new FoundDeviceInfo();

			DeserializeDevice(data, ref position, fdi);
			EnsureAvailable(data, position, 4);
			// A negative advLength is rejected by EnsureAvailable, because count < 0 throws.
			var advLength = BitConverter.ToInt32(data, position);
			position += 4;
			EnsureAvailable(data, position, advLength);
			var adv = new byte[advLength];
			Array.Copy(data, position, adv, 0, adv.Length);
			position += adv.Length;
			fdi.Advertisement = BLEAdvertisementPackage.FromBytes(adv);

			EnsureAvailable(data, position, 4);
			fdi.RSSI = BitConverter.ToInt32(data, position);
			position += 4;

			return fdi;
		}

		internal static byte[] SerializeFoundDevice(IBLEDevice device, BLEAdvertisementPackage advertisementInfo, int rssi)
		{
			var adv = advertisementInfo.ToBytes();

			var ms = new MemoryStream();
			var bytes = SerializeDevice(device);
			ms.Write(bytes, 0, bytes.Length);
			bytes = BitConverter.GetBytes(adv.Length);
			ms.Write(bytes, 0, bytes.Length);
			ms.Write(adv, 0, adv.Length);
			bytes = BitConverter.GetBytes(rssi);
			ms.Write(bytes, 0, bytes.Length);

			return ms.ToArray();
		}

		internal static BLEHostInformation DeserializeHostInformation(byte[] data, ref int position)
        {
			// Object-initializer assignments run in written order, which matches the field order
			// in SerializeHostInformation.
			return new BLEHostInformation()
            {
				HostName = DeserializeString(data, ref position),
				OSBuild = DeserializeString(data, ref position),
				OSSDKVersion = DeserializeString(data, ref position),
				OSVersion = DeserializeString(data, ref position),
				Version = DeserializeString(data, ref position)
            };
        }

		internal static byte[] SerializeHostInformation(BLEHostInformation info)
		{
			MemoryStream ms = new MemoryStream();

			var bytes = SerializeString(info.HostName);
			ms.Write(bytes, 0, bytes.Length);

			bytes = SerializeString(info.OSBuild);
			ms.Write(bytes, 0, bytes.Length);

			bytes = SerializeString(info.OSSDKVersion);
			ms.Write(bytes, 0, bytes.Length);

			bytes = SerializeString(info.OSVersion);
			ms.Write(bytes, 0, bytes.Length);

			bytes = SerializeString(info.Version);
			ms.Write(bytes, 0, bytes.Length);

			return ms.ToArray();
		}
	}
}
