/*
 * Reads the feature-support value from the device on demand and decodes it as a signed 32-bit
 * bitmask.
 */
using CyveZo.App.HI.Platform;
using BLE;
using System.Threading.Tasks;
using System;
using Common.Logging;

namespace CyveZo.App.HI.GN
{
    public class GNFeatureSupport : PlatformProperty
    {
        private static readonly ILogger _logger = LogProvider.LogManager.GetLogger<GNFeatureSupport>();
        
        public GNFeatureSupport()
        {
        }
        
        public async Task<int> GetSupportedFeatures()
        {
            // Read refreshes Data first, so the decode sees the device's current value and not a
            // cached one.
            await Read();
            if (Data?.Length == 4)
            {
                return BitConverter.ToInt32(Data, 0);
            }
            else
            {
                // Any length other than four, including null data, throws with the device
                // attached.
                throw new BLEDeviceException(platform.Device, "Didn't get the expected value from feature support");
            }
        }
    }
}
