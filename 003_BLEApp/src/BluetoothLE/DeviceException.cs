/*
 * Exception that records which IBLEDevice it concerns, alongside the usual message and inner
 * exception of Exception.
 */
using System;

namespace BLE
{
    public class BLEDeviceException : Exception
    {
        /// <summary>
        /// Settable only inside the assembly; each constructor stores the passed device as given,
        /// with no null check.
        /// </summary>
        public IBLEDevice Device { get; internal set; }

        public BLEDeviceException(IBLEDevice device)
        {
            this.Device = device;
        }

        public BLEDeviceException(IBLEDevice device, string message) : base(message)
        {
            this.Device = device;
        }

        public BLEDeviceException(IBLEDevice device, string message, Exception innerException) : base(message, innerException)
        {
            this.Device = device;
        }
    }
}
