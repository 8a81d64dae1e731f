/*
 * Exception for a request the platform cannot serve, tied to a BLE device; each constructor only
 * forwards device, message and inner exception to the base.
 */
using BLE;

namespace CyveZo.App.HI
{
	/// <summary>
	/// Platform does not support request.
	/// </summary>
	public class HIUnsupportedException : BLEDeviceException
	{
		public HIUnsupportedException(IBLEDevice device)
			: base(device)
		{
		}
		public HIUnsupportedException(IBLEDevice device, string message)
			: base(device, message)
		{
		}
		public HIUnsupportedException(IBLEDevice device, string message, System.Exception innerException)
			: base(device, message, innerException)
		{
		}
	}
}
