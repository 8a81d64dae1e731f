using System.Threading.Tasks;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNProximityPairingOffset : PlatformProperty
    {
        byte lastKnownValue = 0xff;
        bool lastKnownValueValid = false;

        /// <summary>
        /// Returns a byte indicating which pairing table is active.
        /// 
        /// Use GNProximityPairingTable to read the updated list of valid tables.
        /// </summary>
        public byte GetLastKnownProximityPairingTableOffset()
        {
            return lastKnownValue;
        }

        public override string ToString()
        {
            if (!lastKnownValueValid)
            {
                return "N/A";
            }

            string[] tblName = new string[] { "RC", "BTB", "SASA", "SASB", "SASC" };

            string name = "Unknown";
            var idx = GetLastKnownProximityPairingTableOffset();
            if (idx < tblName.Length)
            {
                name = tblName[idx];
            }

            return string.Format("{0} - {1}", idx, name);
        }

        /// <summary>
        /// Updates the active pairing table to enable pairing with a new secondary device
        /// </summary>
        /// <param name="offset">Use GNProximityPairingTable to read the update list of valid tables</param>
        public async Task SetProximityPairingTableOffset(byte offset)
        {
            lastKnownValueValid = true;
            lastKnownValue = offset;
            await Write(new byte[] { offset });
        }
    }
}
