/*
 * Checks whether a 15-digit numeric ID carries a valid checksum byte. The decimal ID is read as a
 * number and written out as hex. The first byte is the stored checksum and the next five are the
 * payload. The payload goes through four rounds of a table substitution, and the results are
 * XOR-folded into a checksum with the high bit set. Everything is static and the table is parsed
 * again on every round.
 */
using System;
using System.IO;
using System.Linq;

namespace SmartApp.Core.ClinicAssociation
{
    public static class CallanoIdValidationHelper
    {
        private const int CALLANO_ID_MAX_LENGTH = 15;
        private const int DEFAULT_BYTE_COUNT = 5;
        private const string POST_CHECKSUM_UN_SCRAMBLER_BYTES = "5acafd4245c6c1e49154e97375129460af0a6bd950357dbafca43e1d66e2d530d881f3c7d7640ddf877971eca88f1f6e29449e4b3da763f431dddee6ab1b150e7ecc4db6864ce3373c14a9587b236748f7c333242b11365e1e6df695579d3b19a3bbfff2568eb9ad99e769270907c9b0087649613fdc1655280bef18f9974feee51ab540cfedf8cd3846b278bf908543c525b383fe77e19210ea5134db8a2a5f3a1c20f55359c232b1d126017c06c088d08d2d41d2f19a03a69fe09684fbb8525d21b7aeb4f0ac6817d4c8a1136fa20f987447dad30422934e5c00bdd6026c8b4acb626aa5059b2e9ceb8972c480fa7ace397f0c8cbc82be702faaa02ce85b65";

        public static bool ValidateCallanoId(string callanoId)
        {
            // Any other length, or any non-digit character, returns false. A null ID throws at
            // ToCharArray.
            if (callanoId.ToCharArray().All(char.IsDigit) && callanoId.Length == CALLANO_ID_MAX_LENGTH)
            {
                // Fifteen digits are always less than Int64.MaxValue. 10^14 becomes "5AF3107A4000"
                // (12 hex digits), and IDs from 281474976710656 upward become 13 hex digits.
                var valueDecodedAsHex = Convert.ToInt64(callanoId).ToString("X");
                // Both 12 and 13 hex digits give six bytes. With 13 digits, the final nibble is
                // not read.
                var callanoReprBytes = StringToByteArray(valueDecodedAsHex);
                var payloadBytes = new byte[callanoReprBytes.Length - 1];
                // Copies bytes 1 through 5 into the five-byte payload, leaving out the checksum
                // byte.
                payloadBytes = ByteCopy(callanoReprBytes, payloadBytes, 1, callanoReprBytes.Length);

                // For 10^14 this byte is 0x5A. Its high bit is clear, so it can never equal a
                // generated checksum.
                var checksumFromCallanoId = Buffer.GetByte(callanoReprBytes, 0);
                // DEFAULT_BYTE_COUNT is 5 here, which gives four substitution rounds.
                var generatedChecksum = GenerateCallanoIdChecksum(ObfuscateBytes(payloadBytes, DEFAULT_BYTE_COUNT));

                return generatedChecksum == checksumFromCallanoId;
            }

            return false;
        }

        private static byte[] DeObfuscatedBytes(byte[] values)
        {
            var tbl = StringToByteArray(POST_CHECKSUM_UN_SCRAMBLER_BYTES);
            var count = values.Length;
            var res = new byte[count];

            int delta = 0;

            // Walks from the last byte to the first. Each byte is offset by the input byte to its
            // right, and the last byte is offset by 0.
            for (var i = count - 1; i >= 0; i--)
            {
                // Subtracting delta can go negative, so the next line folds the result back into
                // 0–255. For example, 3 − 200 = −197 becomes 59.
                int k = (values[i] - delta) % 256;
                k = k < 0 ? 256 + k : k;
                Buffer.SetByte(res, i, tbl[k]);
                // delta takes the input byte, not the substituted one, so each output depends only
                // on the original values.
                delta = values[i];
            }

            return res;
        }

        private static byte[] ObfuscateBytes(byte[] seed, int cycles)
        {
            var values = seed;

            // The loop starts at 1, so cycles 5 gives four calls. cycles of 1 or less returns the
            // seed array itself. Otherwise each round returns a new array and seed is left
            // unchanged.
            for (int i = 1; i < cycles; i++)
            {
                values = DeObfuscatedBytes(values);
            }

            return values;
        }

        private static int GenerateCallanoIdChecksum(byte[] bytes)
        {
            var generatedValue = 0;
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                // The last byte starts the fold and every earlier byte is XORed in. For {0x01,
                // 0x02} this gives 0x03.
                generatedValue = i == bytes.Length - 1 ? bytes[i] : generatedValue ^ bytes[i];
            }

            // Setting bit 7 keeps every checksum between 128 and 255. An empty array yields 0x80.
            return generatedValue | 0x80;
        }

        private static byte[] ByteCopy(byte[] source, byte[] dest, int startIndex, int lastIndex)
        {
            int index = 0;
            // Stops at the end of the source or at lastIndex, whichever comes first. dest must
            // hold at least lastIndex − startIndex bytes.
            for (int i = startIndex; i < source.Length && i < lastIndex; i++)
            {
                dest[index++] = source[i];
            }

            return dest;
        }

        private static byte[] StringToByteArray(String hex)
        {
            // Reads hex.Length / 2 character pairs, so an odd trailing character is never read.
            int halfBytesCount = hex.Length / 2;
            byte[] bytes = new byte[halfBytesCount];
            var stringReader = new StringReader(hex);
            for (int i = 0; i < halfBytesCount; i++)
            {
                bytes[i] = Convert.ToByte(new string(new char[] { (char)stringReader.Read(), (char)stringReader.Read() }), 16);
            }

            return bytes;
        }
    }
}
