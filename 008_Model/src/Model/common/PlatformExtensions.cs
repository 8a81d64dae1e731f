/*
 * Builds a BleIdentifier from a platform's product ID and brand. It tries the fit fitting-data
 * property first, then falls back to the separate device-ID and brand-ID properties, and returns
 * null when neither route applies or a BLEDeviceException is thrown.
 */
using BLE;
using HIPlatformInterfaceType = CyveZo.App.HI.HIInterfaceType;
using CyveZo.App.HI;
using CyveZo.App.HI.Fit;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.XPlatform.BleIdentifier;
using System.Threading.Tasks;

namespace Model
{
    public static class PlatformExtensions
    {
        public static async Task<BleIdentifier> GetBleIdentifier(this IHIPlatform hiPlatform)
        {
            try
            {
                var fitProductInfoProperty = await hiPlatform.Get<FitFittingData>();
                if (fitProductInfoProperty != null)
                {
                    // ParsedData is used only after this Read, so the ID and brand come from this
                    // read.
                    await fitProductInfoProperty.Read();
                    uint productId = fitProductInfoProperty.ParsedData.HiModelData.ProductId;
                    Brand bleBrand = fitProductInfoProperty.ParsedData.HiModelData.BrandRecConfig.Brand;
                    return new BleIdentifier((int)productId, bleBrand);
                }

                // fitProductInfoProperty is null when we dont support it - such as earlier firmware versions
                if (hiPlatform.InterfaceType < HIPlatformInterfaceType.BLE && hiPlatform.State != HIPlatformConnectionState.Disconnected)
                {
                    // A platform whose interface type ranks below BLE and is not disconnected gets
                    // no identifier.
                    return null;
                }

                var deviceID = await hiPlatform.Get<GNDevInfoDeviceID>();
                var brandID = await hiPlatform.Get<GNDevInfoBrandID>();
                var properties = new IHIProperty[] { deviceID, brandID };

                // Both properties are read in one batch before their values are taken.
                await hiPlatform.Read(properties);
                return new BleIdentifier((int)deviceID.GetDevInfoDeviceID(), (Brand)brandID.GetBrandId());
            }
            catch (BLEDeviceException)
            {
                // A BLE failure in any Get or Read gives null instead of propagating.
                return null;
            }
        }

    }
}
