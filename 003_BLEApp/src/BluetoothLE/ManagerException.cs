/*
 * Exception that records which IBLEManager it concerns, alongside the usual message and inner
 * exception of Exception.
 */
using System;

namespace BLE
{
    public class BLEManagerException : Exception
    {
        /// <summary>
        /// Settable only inside the assembly; each constructor stores the passed manager as given,
        /// with no null check.
        /// </summary>
        public IBLEManager Manager { get; internal set; }

        public BLEManagerException(IBLEManager manager)
        {
            this.Manager = manager;
        }

        public BLEManagerException(IBLEManager device, string message) : base(message)
        {
            this.Manager = device;
        }

        public BLEManagerException(IBLEManager device, string message, Exception innerException) : base(message, innerException)
        {
            this.Manager = device;
        }
    }
}
