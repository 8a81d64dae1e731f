/*
 * Stores an eight-byte identifier as an unsigned 64-bit number. The timestamp and the FSW version
 * are both taken from that number by LastFittedIDUtility.
 */
using System;
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNLastFittedID : ByteArrayProperty
    {
        public GNLastFittedID() { }

        public ulong GetLastFittedID()
        {
            // For any length other than eight bytes, 0 is returned and passed on to both
            // extractors.
            if (Data != null && Data.Length == 8)
                return BitConverter.ToUInt64(Data, 0);
            return 0;
        }

        public uint GetLastFittedIDTimestamp()
        {
            return LastFittedIDUtility.ExtractTimestampFromLastFittedID(GetLastFittedID());
        }

        public string GetLastFittedIDFSWVersion()
        {
            return LastFittedIDUtility.ExtractFSWVersionFromLastFittedID(GetLastFittedID());
        }

        public async Task SetLastFittedID(ulong lastFittedID)
        {
            // GetBytes uses the same byte order as the decode above, so a written value reads back
            // unchanged.
            await Write(BitConverter.GetBytes(lastFittedID));
        }

        public override string ToString()
        {
            return $"Timestamp  : {GetLastFittedIDTimestamp()}\nFSW Version: {GetLastFittedIDFSWVersion()}";
        }
    }
}
