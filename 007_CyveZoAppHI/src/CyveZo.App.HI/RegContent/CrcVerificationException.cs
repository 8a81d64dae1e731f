using System;

namespace CyveZo.App.HI.RegContent
{
    /// <summary>
    /// Receiver data whose checksum does not match its content.
    /// </summary>
    public class CrcVerificationException : Exception
    {
        public CrcVerificationException(string message) : base(message)
        {
        }
    }
}
