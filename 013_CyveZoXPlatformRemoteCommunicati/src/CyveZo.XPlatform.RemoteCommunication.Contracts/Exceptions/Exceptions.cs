using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Exceptions
{
    /// <summary>
    /// The device is not connected.
    /// </summary>
    public class NotConnectedException : Exception
    {
        public NotConnectedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A BLE operation failed.
    /// </summary>
    public class BleCommandException : Exception
    {
        public BleCommandException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Connecting to a device failed.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The device refused a read or write because the link is not authenticated.
    /// </summary>
    public class InsufficientAuthenticationException : Exception
    {
    }
}
