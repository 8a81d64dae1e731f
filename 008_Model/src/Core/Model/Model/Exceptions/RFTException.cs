/*
 * Declares three exception types, each deriving from a different base: SecurityException,
 * Exception and TimeoutException. Handlers written for that base also catch them. Each offers a
 * parameterless constructor and one that takes a message.
 */
using System;
using System.Security;

namespace Model
{
    public class RFTCertificateException : SecurityException
    {
        public RFTCertificateException() { }
        public RFTCertificateException(String message) : base(message) { }
    }

    public class RFTFittingBlockException : Exception
    {
        public RFTFittingBlockException() { }
        public RFTFittingBlockException(String message) : base(message) { }
    }

    public class RFTRebootHIException : TimeoutException
    {
        public RFTRebootHIException() { }
        public RFTRebootHIException(String message) : base(message) { }
    }
}
