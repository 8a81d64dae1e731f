namespace BLE
{
    /// <summary>
    /// Raised when an operation needs a connection that the device does not have (any more).
    /// </summary>
    public class BLEDeviceDisconnectedException : BLEDeviceException
    {
        public BLEDeviceDisconnectedException(IBLEDevice device) : base(device)
        {
        }

        public BLEDeviceDisconnectedException(IBLEDevice device, string message) : base(device, message)
        {
        }
    }
}
