/*
 * Exposes a write-only command interface as an IHIProperty. Initialize stores the name, the UUID
 * and the platform, cast to HandleBasedPlatform; any other platform type leaves it null. Write
 * keeps the data, sends it to the platform's command interface, then raises OnPropertyWritten.
 * Read always throws.
 */
using System;
using System.Threading.Tasks;
using BLE;

namespace CyveZo.App.HI.Platform
{
	public class PlatformCommand : IHIProperty
	{
		byte[] data;
		HandleBasedPlatform platform;

		public event PropertyChanged OnPropertyChanged;
		public event PropertyChanged OnPropertyWritten;

		public Guid UUID { get; private set; }

		public Task<byte[]> Read()
		{
			throw new global::BLE.BLEDeviceException(platform.Device, "Cannot read on write only interface");
		}

		public async Task Write(byte[] data)
		{
			this.data = data;

			// A clone is sent, so the platform gets an array separate from the one kept in data.
			await platform.WriteDataToCommandInterface((byte[])data.Clone());

			if (OnPropertyWritten != null)
			{
				OnPropertyWritten(this);
			}
		}

		public Task Initialize(IHIPlatform platform, string name, Guid uuid)
		{
			Name = name;
			this.platform = platform as HandleBasedPlatform;
			UUID = uuid;

			return Task.FromResult<object>(null);
		}

		public IHIPlatform Platform { get { return platform; } }

		public bool PreventNotification { get { return false; } }

		public string Name { get; private set; }



		public byte[] Data { get { return data; } }

		public bool Readable { get { return false; } }

		public bool Notifying { get { return false; } }

		public bool Writable { get { return true; } }
	}
}
