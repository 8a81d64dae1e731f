/*
 * Reads and writes a four-byte debug value. SetDebugInfo writes BitConverter.GetBytes, which uses
 * the same host byte order GetDebugInfo reads, so a written value reads back unchanged. Other
 * lengths read as 0.
 */
namespace CyveZo.App.HI.GN
{
    using System;
    using System.Threading.Tasks;
    using CyveZo.App.HI.Platform;

    public class GNDebugInfo : PlatformProperty
    {
        public uint GetDebugInfo()
        {
            if (this.Data != null && this.Data.Length == 4)
            {
                return BitConverter.ToUInt32(this.Data, 0);
            }
            else
            {
                return 0;
            }
        }

        public override string ToString()
        {
            return $"0x{this.GetDebugInfo():X8}";
        }

        public async Task SetDebugInfo(uint debugInfo)
        {
            await this.Write(BitConverter.GetBytes(debugInfo));
        }
    }
}
