/*
 * Turns a one-byte authentication status reported by a BLE device into an exception. AuthException
 * carries the raw byte, and each constant names one code. ThrowAuthExceptionOnCode is the mapping:
 * 0 returns normally, each code with a case throws its own subclass from the companion file, and
 * any other value throws a plain AuthException holding that value. The subclasses pass their code
 * to the base constructor as literals, so those literals and these constants must agree for
 * ErrorCode to match.
 */
using BLE;

namespace CyveZo.App.HI
{
    public class AuthException : global::BLE.BLEDeviceException
    {
        /// <summary>
        /// Device status codes; every one with a case in the switch below maps to a subclass whose
        /// ErrorCode carries the same value.
        /// </summary>
        public const byte FAIL_AUTH_NOT_STARTED = 0x01;
        public const byte FAIL_AUTH_TIMEOUT = 0x02;
        public const byte FAIL_AUTH_BLOCKED = 0x03;
        public const byte FAIL_CERTIFICATE_TYPE_NOT_SUPPORTED = 0x04;
        public const byte FAIL_TYPE_INDEX_NOT_SUPPORTED = 0x05;
        public const byte FAIL_INPUT_LENGTH_NOT_ACCEPTED = 0x06;
        public const byte FAIL_SIGNATURE_VERIFICATION = 0x07;
        public const byte FAIL_ENCRYPTION_LENGTH = 0x08;
        public const byte FAIL_PLAINTEXT_PARAMETERS = 0x09;
        public const byte FAIL_TOKEN_NEEDED = 0x0A;
        public const byte FAIL_DECRYPT_ERROR = 0x0B;
        public const byte FAIL_TOKEN_NOT_ACCEPTED = 0x0C;
        public const byte FAIL_CREDENTIALS_REJECTED = 0x0D;
        public const byte FAIL_CONNECTION_TYPE_NOT_ACCEPTED = 0x0E;
        public const byte FAIL_TYPE_NOT_SUPPORTED = 0x0F;
        public const byte FAIL_INDEX_NOT_SUPPORTED = 0x10;
        public const byte FAIL_APP_AUTH_METHOD_NOT_SUPPORTED = 0x11;
        public const byte FAIL_APP_AUTH_PASSCODE_NOT_ACCEPTED = 0x12;
        public const byte FAIL_AUTH_NOT_ACCEPTED = 0x13;

        /// <summary>
        /// These codes continue the same sequence with no gap after 0x13.
        /// </summary>
        public const byte FAIL_SHARED_INDEX_NOT_SUPPORTED = 0x14;
        public const byte FAIL_HI_WAITS_FOR_REBOOT = 0x15;
        public const byte FAIL_AUTH_INTERRUPTED = 0x16;
        public const byte FAIL_TYPE_AND_CERTIFICATE_NOT_ACCEPTED = 0x17;
        public const byte FAIL_HI_NOT_READY_YET = 0x18;
        public const byte FAIL_HI_NOT_FINISHED_YET = 0x19;

        /// <summary>
        /// These four trusted-bond codes count down from 0xff and have no case in
        /// ThrowAuthExceptionOnCode, so passing one there gives a plain AuthException whose
        /// ErrorCode holds the code.
        /// </summary>
        public const byte FAIL_NO_TRUSTED_BOND = 0xff;
        public const byte FAIL_WRONG_TRUSTED_BOND_METHOD = 0xfe;
        public const byte FAIL_CANNOT_CREATE_TRUSTED_BOND = 0xfd;
        public const byte FAIL_TRUSTED_BOND_TIMEOUT = 0xfc;

        /// <summary>
        /// Numbering resumes at 0x1A after 0x19, so the device codes from 0x01 to 0x1D run without
        /// gaps.
        /// </summary>
        public const byte FAIL_DFU_HASH_NOT_OK = 0x1A;
        public const byte FAIL_DFU_HASH_ILLIGAL_ADDR = 0x1B;

        public const byte FAIL_PASSCODE_BLOCKED = 0x1C;

        public const byte FAIL_MIC_MISMATCH = 0x1D;





        /// <summary>
        /// The raw status byte, fixed at construction; subclasses set it through the base
        /// constructor.
        /// </summary>
        public readonly byte ErrorCode;

        /// <summary>
        /// Public, so a caller can build an exception for any code, including ones with no
        /// subclass; the device goes to the base BLE exception.
        /// </summary>
        public AuthException(global::BLE.IBLEDevice device, byte errorCode) : base(device)
        {
            this.ErrorCode = errorCode;
        }
        /// <summary>
        /// Returns only for 0 and throws for every other byte. Example: 0x07 throws
        /// SignatureVerificationException with ErrorCode 7; 0x42 matches no case and throws
        /// AuthException with ErrorCode 0x42.
        /// </summary>
        internal static void ThrowAuthExceptionOnCode(global::BLE.IBLEDevice device, byte code)
        {
            switch (code)
            {
                case FAIL_AUTH_NOT_STARTED:
                    throw new AuthNotStartedException(device);
                case FAIL_AUTH_TIMEOUT:
                    throw new AuthTimeOutException(device);
                case FAIL_AUTH_BLOCKED:
                    throw new AuthBlockedException(device);
                case FAIL_CERTIFICATE_TYPE_NOT_SUPPORTED:
                    throw new CertificateTypeNotSupportedException(device);
                case FAIL_TYPE_INDEX_NOT_SUPPORTED:
                    throw new TypeIndexNotSupportedException(device);
                case FAIL_INPUT_LENGTH_NOT_ACCEPTED:
                    throw new InputLengthNotSupportedException(device);
                case FAIL_SIGNATURE_VERIFICATION:
                    throw new SignatureVerificationException(device);
                case FAIL_ENCRYPTION_LENGTH:
                    throw new EncryptedLengthException(device);
                case FAIL_PLAINTEXT_PARAMETERS:
                    throw new PlainTextParametersException(device);
                case FAIL_TOKEN_NEEDED:
                    throw new TokenNeededException(device);
                case FAIL_DECRYPT_ERROR:
                    throw new DecryptErrorException(device);
                case FAIL_TOKEN_NOT_ACCEPTED:
                    throw new TokenNotAcceptedException(device);
                case FAIL_CREDENTIALS_REJECTED:
                    throw new CredentialsRejectedException(device);
                case FAIL_CONNECTION_TYPE_NOT_ACCEPTED:
                    throw new ConnectionTypeNotAcceptedException(device);
                case FAIL_TYPE_NOT_SUPPORTED:
                    throw new TypeNotSupportedException(device);
                case FAIL_INDEX_NOT_SUPPORTED:
                    throw new IndexNotSupportedException(device);
                case FAIL_APP_AUTH_METHOD_NOT_SUPPORTED:
                    throw new AppAuthMethodNotSupportedException(device);
                case FAIL_APP_AUTH_PASSCODE_NOT_ACCEPTED:
                    throw new AppAuthPasscodeNotAcceptedException(device);
                case FAIL_AUTH_NOT_ACCEPTED:
                    throw new AuthNotAcceptedException(device);
                case FAIL_SHARED_INDEX_NOT_SUPPORTED:
                    throw new SharedIndexNotSupportedException(device);
                case FAIL_HI_WAITS_FOR_REBOOT:
                    throw new HIWaitsForRebootException(device);
                case FAIL_AUTH_INTERRUPTED:
                    throw new AuthInterruptedException(device);
                case FAIL_TYPE_AND_CERTIFICATE_NOT_ACCEPTED:
                    throw new TypeAndCertificateNotAcceptedException(device);
                case FAIL_HI_NOT_READY_YET:
                    throw new HINotReadyYetException(device);
                case FAIL_HI_NOT_FINISHED_YET:
                    throw new HINotFinishedYetException(device);
                case FAIL_DFU_HASH_NOT_OK:
                    throw new DfuHashNokOkException(device);
                case FAIL_DFU_HASH_ILLIGAL_ADDR:
                    throw new DfuHashIlligalAddrException(device);
                case FAIL_PASSCODE_BLOCKED:
                    throw new PasscodeBlockedException(device);
                case FAIL_MIC_MISMATCH:
                    throw new MicMismatchException(device);
                // Zero is the only value that returns, so a success response can pass through this
                // call with no exception.
                case 0:
                    return;

            }

            // Reached for every nonzero code without a case, including 0xFC to 0xFF.
            throw new AuthException(device, code);
        }
    }



}
