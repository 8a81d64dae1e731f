/*
 * Reads a four-byte cached value as a uint in host byte order, yielding 0 for any other length.
 * ToString prints it as eight hex digits, such as 0x0000002A.
 */
namespace CyveZo.App.HI.GN
{
    using System;
    using CyveZo.App.HI.Platform;

    public class GNAvailableProgramsVersion : PlatformProperty
    {
        public uint GetAvailableProgramsVersion()
        {
            uint rc;

            if (this.Data != null
                && this.Data.Length == 4)
            {
                rc = BitConverter.ToUInt32(this.Data, 0);
            }
            else
            {
                rc = 0;
            }

            return rc;
        }

        public override string ToString()
        {
            return $"0x{this.GetAvailableProgramsVersion():X8}";
        }
    }
}
