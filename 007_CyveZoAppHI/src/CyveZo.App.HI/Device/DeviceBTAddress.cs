/*
 * Turns the raw address bytes into a number and into a 12-digit hex string.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.Device
{
    /// <summary>
    /// The instrument's Bluetooth address, 6 bytes, least significant byte first.
    /// </summary>
    public class DeviceBTAddress : PlatformProperty
    {
        public ulong GetBTAddress()
        {
            ulong address = 0;
            var data = Data;
            if (data != null)
            {
                for (int i = 0; i < data.Length && i < 6; i++)
                {
                    // Byte i lands in bits 8i to 8i+7, so 01 02 03 04 05 06 gives 0x060504030201.
                    // Bytes past the sixth are ignored, and missing bytes stay zero.
                    address |= (ulong)data[i] << (8 * i);
                }
            }
            return address;
        }

        public override string ToString()
        {
            return GetBTAddress().ToString("X12");
        }
    }
}
