/*
 * Gives each authentication status code its own exception type, so a caller can catch one failure
 * or catch AuthException for all of them. Each subclass takes only the device and fixes the code
 * it hands to the base constructor; none adds state or behavior. The codes are written as literals
 * that repeat the AuthException constants, so changing a code means editing both places.
 */
using BLE;

namespace CyveZo.App.HI
{
    /// <summary>
    /// Code 0x01, thrown by ThrowAuthExceptionOnCode when the device reports FAIL_AUTH_NOT_STARTED.
    /// </summary>
    public class AuthNotStartedException : AuthException
    {
        public AuthNotStartedException(IBLEDevice device) : base(device, 0x01) { }
    }

    public class AuthTimeOutException : AuthException
    {
        public AuthTimeOutException(IBLEDevice device) : base(device, 0x02){}
    }

    public class AuthBlockedException : AuthException
    {
        public AuthBlockedException(IBLEDevice device) : base(device, 0x03){}
    }

    public class CertificateTypeNotSupportedException : AuthException
    {
        public CertificateTypeNotSupportedException(IBLEDevice device) : base(device, 0x04){}
    }

    public class TypeIndexNotSupportedException : AuthException
    {
        public TypeIndexNotSupportedException(IBLEDevice device) : base(device, 0x05){}
    }

    public class InputLengthNotSupportedException : AuthException
    {
        public InputLengthNotSupportedException(IBLEDevice device) : base(device, 0x06) { }
    }

    /// <summary>
    /// Code 0x07, raised for FAIL_SIGNATURE_VERIFICATION.
    /// </summary>
    public class SignatureVerificationException : AuthException
    {
        public SignatureVerificationException(IBLEDevice device) : base(device, 0x07) { }
    }

    public class EncryptedLengthException : AuthException
    {
        public EncryptedLengthException(IBLEDevice device) : base(device, 0x08) { }
    }

    public class PlainTextParametersException : AuthException
    {
        public PlainTextParametersException(IBLEDevice device) : base(device, 0x09) { }
    }

    public class TokenNeededException : AuthException
    {
        public TokenNeededException(IBLEDevice device) : base(device, 0x0A) { }
    }

    public class DecryptErrorException : AuthException
    {
        public DecryptErrorException(IBLEDevice device) : base(device, 0x0B) { }
    }

    public class TokenNotAcceptedException : AuthException
    {
        public TokenNotAcceptedException(IBLEDevice device) : base(device, 0x0C) { }
    }

    /// <summary>
    /// Code 0x0D, raised for FAIL_CREDENTIALS_REJECTED.
    /// </summary>
    public class CredentialsRejectedException : AuthException
    {
        public CredentialsRejectedException(IBLEDevice device) : base(device, 0x0D) { }
    }

    public class ConnectionTypeNotAcceptedException : AuthException
    {
        public ConnectionTypeNotAcceptedException(IBLEDevice device) : base(device, 0x0E) { }
    }

    public class TypeNotSupportedException : AuthException
    {
        public TypeNotSupportedException(IBLEDevice device) : base(device, 0x0F) { }
    }

    public class IndexNotSupportedException : AuthException
    {
        public IndexNotSupportedException(IBLEDevice device) : base(device, 0x10) { }
    }

    public class AppAuthMethodNotSupportedException : AuthException
    {
        public AppAuthMethodNotSupportedException(IBLEDevice device) : base(device, 0x11) { }
    }

    public class AppAuthPasscodeNotAcceptedException : AuthException
    {
        public AppAuthPasscodeNotAcceptedException(IBLEDevice device) : base(device, 0x12) { }
    }

    public class AuthNotAcceptedException : AuthException
    {
        public AuthNotAcceptedException(IBLEDevice device) : base(device, 0x13) { }
    }

    /// <summary>
    /// Code 0x14 begins the codes after FAIL_AUTH_NOT_ACCEPTED and is mapped like the rest.
    /// </summary>
    public class SharedIndexNotSupportedException : AuthException
    {
        public SharedIndexNotSupportedException(IBLEDevice device) : base(device, 0x14) { }
    }

    public class HIWaitsForRebootException : AuthException
    {
        public HIWaitsForRebootException(IBLEDevice device) : base(device, 0x15) { }
    }

    public class AuthInterruptedException : AuthException
    {
        public AuthInterruptedException(IBLEDevice device) : base(device, 0x16) { }
    }

    public class TypeAndCertificateNotAcceptedException : AuthException
    {
        public TypeAndCertificateNotAcceptedException(IBLEDevice device) : base(device, 0x17) { }
    }

    /// <summary>
    /// Code 0x18, raised for FAIL_HI_NOT_READY_YET.
    /// </summary>
    public class HINotReadyYetException : AuthException
    {
        public HINotReadyYetException(IBLEDevice device) : base(device, 0x18) { }
    }

    public class HINotFinishedYetException : AuthException
    {
        public HINotFinishedYetException(IBLEDevice device) : base(device, 0x19) { }
    }

    /// <summary>
    /// The four trusted-bond types below use codes 0xFC to 0xFF, for which ThrowAuthExceptionOnCode
    /// has no case. They are raised only where code constructs them directly.
    /// </summary>
    public class TrustedBondTimeoutException : AuthException
    {
        public TrustedBondTimeoutException(IBLEDevice device) : base(device, 0xFC) { }
    }

    public class CannotCreateTrustedBondException : AuthException
    {
        public CannotCreateTrustedBondException(IBLEDevice device) : base(device, 0xFD) { }
    }

    public class WrongTrustedBondMethodException : AuthException
    {
        public WrongTrustedBondMethodException(IBLEDevice device) : base(device, 0xFE) { }
    }

    /// <summary>
    /// Code 0xFF, matching FAIL_NO_TRUSTED_BOND, the highest value a byte code can take.
    /// </summary>
    public class NoTrustedBondException : AuthException
    {
        public NoTrustedBondException(IBLEDevice device) : base(device, 0xFF) { }
    }

    /// <summary>
    /// Code 0x1A, raised for FAIL_DFU_HASH_NOT_OK.
    /// </summary>
    public class DfuHashNokOkException : AuthException
    {
        public DfuHashNokOkException(IBLEDevice device) : base(device, 0x1A) { }
    }

    public class DfuHashIlligalAddrException : AuthException
    {
        public DfuHashIlligalAddrException(IBLEDevice device) : base(device, 0x1B) { }
    }

    /// <summary>
    /// Code 0x1C, raised for FAIL_PASSCODE_BLOCKED.
    /// </summary>
    public class PasscodeBlockedException : AuthException
    {
        public PasscodeBlockedException(IBLEDevice device) : base(device, 0x1C) { }
    }

    /// <summary>
    /// Code 0x1D, the highest mapped code. A new code needs a constant, a switch case and a
    /// subclass like this one, with the same value in all three.
    /// </summary>
    public class MicMismatchException : AuthException
    {
        public MicMismatchException(IBLEDevice device) : base(device, 0x1D) { }
    }
}
