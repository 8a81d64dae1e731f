namespace BLE
{
    /// <summary>
    /// Raised when a write to a device fails.
    /// </summary>
    public class BLEDeviceWriteException : BLEDeviceException
    {
        public BLEDeviceWriteException(IBLEDevice device, string message) : base(device, message)
        {
        }
    }
}
