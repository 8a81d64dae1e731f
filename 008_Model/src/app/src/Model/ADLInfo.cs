/*
 * Holds a 16-bit timestamp and an optional raw byte payload, and renders both as text for logging,
 * with the payload shown as colon-separated hex pairs.
 */
using System;

namespace Model
{
    public class ADLInfo
    {
        public ushort Timestamp { get; set; }
        public byte[] ADLData { get; set; }

        public ADLInfo(ushort timestamp, byte[] adlData)
        {
            Timestamp = timestamp;
            ADLData = adlData;
        }

        public static ADLInfo Default()
        {
            return new ADLInfo(0, null);
        }

        private static string ByteArrayToString(byte[] ba)
        {
            if (ba == null)
                return "";

            // BitConverter gives pairs such as "0A-FF", and swapping the dashes yields "0A:FF". A
            // null payload, as from Default(), prints as empty text.
            return BitConverter.ToString(ba).Replace("-", ":");
        }

        public override string ToString()
        {
            return string.Format("(Timestamp={0}, ADLData=\"{1}\")", Timestamp, ByteArrayToString(ADLData));
        }
    }
}
