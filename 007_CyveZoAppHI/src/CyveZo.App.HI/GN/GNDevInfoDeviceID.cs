/*
 * Decodes the property's bytes as an unsigned 32-bit number with BitConverter. It gives 0 unless
 * exactly four bytes are held, and ToString prints that number.
 */
using System;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNDevInfoDeviceID : PlatformProperty
    {
        public GNDevInfoDeviceID() { }

        public uint GetDevInfoDeviceID()
        {
            if (Data != null && Data.Length == 4)
                return BitConverter.ToUInt32(Data, 0);
            return 0;
        }

        public override string ToString()
        {
            return GetDevInfoDeviceID().ToString();
        }
    }
}
