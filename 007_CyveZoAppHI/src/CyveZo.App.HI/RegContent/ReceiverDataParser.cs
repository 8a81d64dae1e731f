using System;

namespace CyveZo.App.HI.RegContent
{
    /// <summary>The receiver an instrument reports.</summary>
    public class ReceiverData
    {
        public ReceiverData(ReceiverType receiverType)
        {
            ReceiverType = receiverType;
        }

        public ReceiverType ReceiverType { get; }
    }

    /// <summary>The receiver-in-ear data (GNRieDetectData) read apart.</summary>
    public class ReceiverDataContent
    {
        public ReceiverDataContent(ReceiverData currentReceiverData)
        {
            CurrentReceiverData = currentReceiverData;
        }

        public ReceiverData CurrentReceiverData { get; }
    }

    /// <summary>
    /// Reads the receiver-in-ear data: a format byte (1), the type of the receiver now in place, any further
    /// receiver bytes, and a CRC-16 (CCITT, initial value 0xFFFF) over all that, low byte first.
    /// </summary>
    public static class ReceiverDataParser
    {
        private const byte SupportedFormat = 1;
        private const int MinimumLength = 4;

        public static ReceiverDataContent Parse(byte[] data)
        {
            if (data == null || data.Length < MinimumLength || data[0] != SupportedFormat)
            {
                throw new NotSupportedException("Receiver data is missing or of an unknown format.");
            }

            var length = data.Length - 2;
            var crc = (ushort)(data[length] | (data[length + 1] << 8));
            if (crc != Crc16(data, length))
            {
                throw new CrcVerificationException("Receiver data does not match its CRC.");
            }

            return new ReceiverDataContent(new ReceiverData((ReceiverType)data[1]));
        }

        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (var i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }

            return crc;
        }
    }
}
