/*
 * Holds a network ID as bytes and adds helpers that test for a nonzero ID and turn the bytes into
 * a big-endian integer. A further helper packs that integer into 32 bits and byte-swaps the
 * result.
 */
using System;
using System.Linq;
using System.Text;

namespace CyveZo.App.HI
{
    public class NetworkIDProperty : ByteArrayProperty
    {
        public string GetNetworkID()
        {
            return GetByteArray();
        }

        public bool IsSet
        {
            get
            {
                // Null, empty or all-zero data counts as not set.
                if (Data != null && Data.Length > 0)
                {
                    foreach (var value in Data) 
                    {
                        if (value > 0)
                            return true;
                    }
                }

                return false;
            }
        }

        public virtual ulong ToLong()
        {
            ulong value = 0;

            if (Data != null)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    // Big-endian: the first byte is the most significant, so {0x01, 0x02} gives
                    // 0x0102 = 258.
                    value |= ((ulong)Data[i]) << (8 * ((Data.Length - 1) - i));
                }
            }

            return value;
        }

        public static ulong ToLong(byte[] bytes)
        {
            ulong value = 0;

            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    value |= ((ulong)bytes[i]) << (8 * ((bytes.Length - 1) - i));
                }
            }

            return value;
        }

        public static UInt32 ReversedNetworkId(byte[] networkBytes)
        {
            var long_data = ToLong(networkBytes);
            // GetBytes and ToUInt32 on the reversed 4-byte array swap the byte order on a
            // little-endian host, so 0x11223344 becomes 0x44332211.
            byte[] long_data_bytes = BitConverter.GetBytes(FromNetworkAddress(long_data));
            var reversed_long_data_bytes = long_data_bytes.Reverse().ToArray();
            return BitConverter.ToUInt32(reversed_long_data_bytes, 0);
        }

        public static UInt32 FromNetworkAddress(ulong lea)
        {
            if (lea == 0)
                return 0;

            UInt32 ret = 0;

            const uint mask = 31;
            // Takes the seven lowest bytes, least significant first, subtracts 48 from each, keeps
            // 5 bits and shifts them in. Earlier bytes move higher, and only the last 32 bits
            // remain. A zero input returns 0 before the XOR.
            for (int shift = 0; shift < 7; ++shift, lea >>= 8)
                ret = (ret << 5) | (uint)((((uint)(lea & 0xff) - 48) & mask));

            return ret ^ 0x474E5253;
        }
    }
}
