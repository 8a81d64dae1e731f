/*
 * Exposes a notify-only property: reads and writes throw, and values arrive only through the
 * internal Data setter. The setter raises OnPropertyChanged and signals a manual-reset event,
 * which lets WaitForResponse return the stored data. A caller calls Reset before an exchange and
 * then awaits WaitForResponse.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BLE;

namespace CyveZo.App.HI.Platform
{
	public class PlatformNotify : IHIProperty
	{
		byte[] data;
		HandleBasedPlatform platform;

		public event PropertyChanged OnPropertyChanged;
		public event PropertyChanged OnPropertyWritten;

		public Guid UUID { get; private set; }

		public Task Initialize(IHIPlatform platform, string name, Guid uuid)
		{
			Name = name;
			this.platform = platform as HandleBasedPlatform;
			UUID = uuid;
			return Task.FromResult<object>(null);
		}

		public string Name { get; private set; }
		public bool Readable { get { return false; } }
		public bool Notifying { get { return false; } }
		public bool Writable { get { return false; } }
		public IHIPlatform Platform { get { return platform; } }
		public Task<byte[]> Read()
		{
			throw new global::BLE.BLEDeviceException(platform.Device, "Cannot read on notify only interface");
		}

		public Task Write(byte[] data)
		{
			throw new global::BLE.BLEDeviceException(platform.Device, "Cannot write on notify only interface");
		}

		/// <summary>
		/// This is a manual-reset event, so once Data is set it stays signaled until Reset is
		/// called. A later WaitForResponse without a Reset returns the previous data at once.
		/// </summary>
		ManualResetEvent resetEvent = new ManualResetEvent(false);
		public void Reset()
		{
			resetEvent.Reset();
		}

		public bool PreventNotification { get { return false; } }

		public async Task<byte[]> WaitForResponse()
		{
			// The blocking wait runs on a pool thread, so the caller's thread is not held for up
			// to 25000 ms.
			bool signaled = await Task.Run(() => { return resetEvent.WaitOne(25000); });
			if (!signaled)
			{
				throw new global::BLE.BLEDeviceException(platform.Device, "Timed out waiting for notification");
			}
			return data;
		}

		public byte[] Data
		{
			get
			{
				return data;
			}
			internal set
			{
				data = value;
				if (OnPropertyChanged != null)
				{
					OnPropertyChanged(this);
				}
				resetEvent.Set();
			}
		}
	}
}
