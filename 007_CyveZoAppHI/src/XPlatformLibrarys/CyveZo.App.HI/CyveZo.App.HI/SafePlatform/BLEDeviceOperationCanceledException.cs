/*
 * Defines a BLEDeviceException subtype for a canceled device operation. Its three constructors
 * forward the device, and optionally a message and inner exception, to the base class.
 */
using BLE;

namespace CyveZo.App.HI.SafePlatform
{
    public class BLEDeviceOperationCanceledException : BLEDeviceException
    {
        public BLEDeviceOperationCanceledException(IBLEDevice device) : base(device)
        {
        }

        public BLEDeviceOperationCanceledException(IBLEDevice device, string message) : base(device, message)
        {
        }

        public BLEDeviceOperationCanceledException(IBLEDevice device, string message, System.Exception innerException) : base(device, message, innerException)
        {
        }
    }
}
