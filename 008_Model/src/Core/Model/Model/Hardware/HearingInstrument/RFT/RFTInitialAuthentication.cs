/*
 * Parses a received certificate block in the constructor. The layout is an 8-byte header, then a
 * 256-byte signature, then the body. Header and body are joined into one message, and fields are
 * read from fixed offsets in little-endian order. The parsed values are stored in private fields
 * and exposed only through read-only properties. A block too short for these offsets makes the
 * constructor throw.
 */
using System;

namespace Model
{
    public class RFTInitialAuthentication
    {
        #region Byte offsets

        const UInt16 RSA_ENCRYPTED_MESSAGE_BYTE_SIZE = 128;
        const UInt16 RSA_PAYLOAD_MESSAGE_BYTE_SIZE = RSA_ENCRYPTED_MESSAGE_BYTE_SIZE - 11;
        const UInt16 RSA2K_SIGNATURE_BYTE_SIZE = 2048 / 8;
        const UInt16 CERTIFICATE_HEADER_BYTE_SIZE = 8;
        const UInt16 SHA2_HASH_BYTE_SIZE = 256 / 8;
        const UInt16 CHALLENGE_BYTE_SIZE = 128 / 8;
        const UInt16 BT_ADDRESS_BYTE_SIZE = 48 / 8;
        const UInt16 HIID_BYTE_SIZE = 160 / 8;
        const UInt16 AES_KEY_BYTE_SIZE = 128 / 8;
        const UInt16 AES_COUNTER_BYTE_SIZE = 128 / 8;
        const UInt16 TOKEN_BASE_KEY_BYTE_SIZE = 256 / 8;
        const UInt16 FSW_SESSIONKEY_ENCRYPTED_RFT_FITTING_BLOCK_KEY_BYTE_SIZE = 512 / 8;

        #endregion

        #region constants

        const byte HI_IS_NOT_PREFITTED = 0;
        const byte HI_IS_PREFITTED = 1;

        #endregion
        #region Private Properties

        /// <summary>
        /// Set once by the constructor's parse and never changed afterwards.
        /// </summary>
        UInt16 rftType;
        byte[] hiid;
        UInt64 btAddress;
        UInt16 hiRftAuthenticationDataLength;
        byte[] hiRftAuthenticationData;
        UInt32 rftID;

        #endregion

        #region Constructors

        public RFTInitialAuthentication(byte[] data)
        {
            VerifyRftInitialCommonPackageFromHsm(data);
        }

        #endregion

        #region Public Properties

        public UInt16 RFTType
        {
            get { return rftType; }
        }

        public UInt32 RFTID
        {
            get { return rftID; }
        }

        /// <summary>
        /// Returns the clock at each read, not the time of parsing, so two reads can differ.
        /// </summary>
        public DateTime Timestamp
        {
            get { return DateTime.Now; }
        }

        public byte[] HIID
        {
            get { return hiid; }
        }

        public UInt64 BtAddress

        {
            get { return btAddress; }
        }

        public UInt16 HiRFTAuthenticationDataLength
        {
            get { return hiRftAuthenticationDataLength; }
        }
        public byte[] HiRFTAuthenticationData
        {
            get { return hiRftAuthenticationData; }
        }

        #endregion

        private void VerifyRftInitialCommonPackageFromHsm(byte[] receivedRftInitialCertificate)
        {
            // The message has the input length minus 256. For an input of 320 bytes, it holds the
            // 8 header bytes followed by the 56 bytes after the signature.
            byte[] message = new byte[receivedRftInitialCertificate.Length - RSA2K_SIGNATURE_BYTE_SIZE];
            byte[] signature = new byte[RSA2K_SIGNATURE_BYTE_SIZE];

            Array.Copy(receivedRftInitialCertificate, message, CERTIFICATE_HEADER_BYTE_SIZE);
            Array.Copy(receivedRftInitialCertificate, CERTIFICATE_HEADER_BYTE_SIZE + RSA2K_SIGNATURE_BYTE_SIZE, message, CERTIFICATE_HEADER_BYTE_SIZE, receivedRftInitialCertificate.Length - RSA2K_SIGNATURE_BYTE_SIZE - CERTIFICATE_HEADER_BYTE_SIZE);
            Array.Copy(receivedRftInitialCertificate, CERTIFICATE_HEADER_BYTE_SIZE, signature, 0, RSA2K_SIGNATURE_BYTE_SIZE);

            // Offsets below count within the message, after the 8-byte header: type at 8, six
            // reserved bytes, ID at 16, HIID at 20 to 39, address at 40 to 45, length at 46, data
            // from 48.
            UInt16 byteOffset = CERTIFICATE_HEADER_BYTE_SIZE;

            rftType = read16LE(message, byteOffset);
            byteOffset += sizeof(UInt16);

            // RFITA reserved fields
            byteOffset += 6;

            rftID = read32LE(message, byteOffset);
            byteOffset += sizeof(UInt32);

            hiid = new byte[HIID_BYTE_SIZE];
            Array.Copy(message, byteOffset, hiid, 0, hiid.Length);
            byteOffset += HIID_BYTE_SIZE;

            // The 6 address bytes go into a zeroed 8-byte buffer so they can be read as a 64-bit
            // value. On a little-endian platform, bytes 01 02 03 04 05 06 give 0x060504030201.
            byte[] bytes = new byte[8];
            Array.Copy(message, byteOffset, bytes, 0, BT_ADDRESS_BYTE_SIZE);

            btAddress = BitConverter.ToUInt64(bytes, 0);
            byteOffset += BT_ADDRESS_BYTE_SIZE;

            // The data length comes from the block itself. The input must be at least 304 plus
            // that length bytes, or the copy below throws.
            hiRftAuthenticationDataLength = read16LE(message, byteOffset);
            byteOffset += sizeof(UInt16);

            hiRftAuthenticationData = new byte[hiRftAuthenticationDataLength];
            Array.Copy(message, byteOffset, hiRftAuthenticationData, 0, hiRftAuthenticationData.Length);
            byteOffset += hiRftAuthenticationDataLength;

        }

        /// <summary>
        /// The first byte is the low byte; e.g. [0x34, 0x12] gives 0x1234.
        /// </summary>
        private static UInt16 read16LE(byte[] source, int index)
        {
            return (UInt16)(source[index] |
                            (UInt16)(source[index + 1] << 8));
        }

        /// <summary>
        /// Byte 0 is lowest and byte 3 highest; e.g. [0x78, 0x56, 0x34, 0x12] gives 0x12345678.
        /// </summary>
        private static UInt32 read32LE(byte[] source, int index)
        {
            return (UInt32)source[index] |
                            ((UInt32)source[index + 1] << 8) |
                            ((UInt32)source[index + 2] << 16) |
                            ((UInt32)source[index + 3] << 24);
        }
    }
}
