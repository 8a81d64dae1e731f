/*
 * Defines a BLEDeviceException subtype for timeouts. Its three constructors pass the device,
 * message and inner exception straight to the base class.
 */
using BLE;

namespace CyveZo.App.HI
{
	public class TimeoutBLEException : BLEDeviceException
	{
		public TimeoutBLEException(IBLEDevice device)
			: base(device)
		{
		}

		public TimeoutBLEException(IBLEDevice device, string message)
			: base(device, message)
		{
		}

		public TimeoutBLEException(IBLEDevice device, string message, System.Exception innerException)
			: base(device, message, innerException)
		{
		}
	}
}
