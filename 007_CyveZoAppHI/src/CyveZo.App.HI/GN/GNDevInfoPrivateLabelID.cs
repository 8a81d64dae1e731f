/*
 * Decodes the property's bytes as an unsigned 16-bit number with BitConverter, only when exactly
 * two bytes are held. Otherwise it gives 0, which ToString then prints.
 */
using System;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNDevInfoPrivateLabelID : PlatformProperty
    {
        public GNDevInfoPrivateLabelID() {}

        public ushort GetDevInfoPrivateLabelID()
        {
            if (Data != null && Data.Length == 2)
                return BitConverter.ToUInt16(Data, 0);
            return 0;
        }

        public override string ToString()
        {
            return GetDevInfoPrivateLabelID().ToString();
        }
    }
}
