/*
 * Fetches the noise level from the device on each call and decodes it as a signed 16-bit value.
 */
using CyveZo.App.HI.Platform;
using System.Threading.Tasks;
using BLE;
using System;

namespace CyveZo.App.HI.GN
{
    public class GNGetNoiseLevel : PlatformProperty
    {
        public GNGetNoiseLevel() { }

        public async Task<int> ReadNoiseLevel()
        {
            await Read();
            // Data is read once into a local variable, so the check and the decode work on the
            // same array.
            var data = Data;
            if (data != null && data.Length == 2)
            {
                return BitConverter.ToInt16(data, 0);
            }
            else
            {
                // Null data or any length other than two throws with the device attached.
                throw new BLEDeviceException(platform.Device, "Didn't get the expected value from noise level");
            }
        }
    }
}
