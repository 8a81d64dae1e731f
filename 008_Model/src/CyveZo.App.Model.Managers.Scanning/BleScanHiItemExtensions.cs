/*
 * Fills a BleScanHiItem for a scanned hearing instrument, either from HiModelData already at hand
 * or by reading properties live from an IHIPlatform, and logs the pairs a scan found.
 * PopulateWithOutHIModelData gets the property objects, reads most of them in one batch, then
 * branches on whether the device-ID property was obtained. Only that branch calls
 * PopulateProductId, which reads device and brand IDs in a second batch, and only when ProductId
 * is still 0. PrintFoundPairs logs each pair and hands each side to PrintBleScanHIItem.
 */
using BLE;
using CyveZo.App.HI;
using CyveZo.App.HI.DataStructures;
using CyveZo.App.HI.DevInfo;
using CyveZo.App.HI.GN;
using CyveZo.XPlatform.BleIdentifier;
using Common.Logging;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.Model.Managers.Scanning
{
    internal static class BleScanHIItemExtension
    {
        public static void PopulateFromHIModelData(this BleScanHiItem item, HiModelData hiModelData)
        {
            // The side comes from the brand configuration's left flag; anything not left is
            // recorded as Right.
            item.Side = hiModelData.BrandRecConfig.IsLeftSide ? HearingInstrumentSide.Left : HearingInstrumentSide.Right;
            item.OwnId = hiModelData.OwnNetworkId;
            item.OtherId = hiModelData.OtherNetworkId;
            item.FirmwareRevision = hiModelData.FwRevision.VersionWithoutFormat;
            item.SerialNumber = hiModelData.SerialNoAsText;
            item.ProductId = hiModelData.ProductId;
            // The display name is looked up from the product ID and the configured brand, with no
            // live reads.
            item.ProductIdName = BleIdentifier.GetDeviceName((int)hiModelData.ProductId, hiModelData.BrandRecConfig.Brand);
        }

        /// <summary>
        /// The side, IDs, firmware revision and serial number come from a single batched read;
        /// whether gnDeviceId is null picks the supported path or the P4/P5 fallback.
        /// </summary>
        public static async Task PopulateWithOutHIModelData(this BleScanHiItem item, IHIPlatform platform, CancellationToken cancellationToken)
        {
            // Read side
            var side = await platform.Get<GNLeftRight>();

            // Read own and other IDs
            var ownId = await platform.Get<GNOwnID>();
            var otherId = await platform.Get<GNOtherID>();

            // Read dev info and brand IDs
            var gnDeviceId = await platform.Get<GNDevInfoDeviceID>();
            var gnDeviceBrandId = await platform.Get<GNDevInfoBrandID>();

            // Read additional info from Device Information service
            var firmwareRevision = await platform.Get<DevInfoFWRevision>();
            var serialNumber = await platform.Get<DevInfoSerialNumber>();

            // Read the properties
            await platform.Read(new IHIProperty[] { side, ownId, otherId, firmwareRevision, serialNumber }, cancellationToken: cancellationToken);

            // Set some data
            item.Side = side.IsLeftSide ? HearingInstrumentSide.Left : HearingInstrumentSide.Right;
            item.FirmwareRevision = firmwareRevision.GetFirmwareRevision();
            item.SerialNumber = serialNumber.GetSerialNumber();

            // If GNDevInfoDeviceID is not null, it should be fine to create our own device id,
            // otherwise the device is probably an unsupported p4/5, and information will be missing
            if (gnDeviceId != null)
            {
                // On this path the raw long values are passed through
                // NetworkIDProperty.FromNetworkAddress, while the fallback branch stores them
                // unchanged.
                item.OwnId = NetworkIDProperty.FromNetworkAddress(ownId.ToLong());
                item.OtherId = NetworkIDProperty.FromNetworkAddress(otherId.ToLong());

                // This must run before the BleIdentifier is built, because the identifier takes
                // the ProductId that this call sets.
                await item.PopulateProductId(platform, gnDeviceId, gnDeviceBrandId, cancellationToken);

                var bleIdentifier = new BleIdentifier((int)item.ProductId, (Brand)gnDeviceBrandId.GetBrandId());

                item.ProductIdName = bleIdentifier.ToDeviceNameWithBrandInfo();
                item.IsP4P5 = false;
                // Rechargeability follows only from the identifier's battery size.
                item.IsRechargeable = bleIdentifier.BatterySize == BatterySize.Rechargeble;
            }
            else
            {
                // The fallback stores the raw IDs, sets ProductId to 0 and leaves ProductIdName as
                // it was.
                item.OwnId = ownId.ToLong();
                item.OtherId = otherId.ToLong();
                item.ProductId = 0;
                item.IsP4P5 = true;
                item.IsRechargeable = false;
            }
        }

        private static async Task PopulateProductId(this BleScanHiItem item, IHIPlatform platform, GNDevInfoDeviceID gnDeviceId, GNDevInfoBrandID gnDeviceBrandId, CancellationToken cancellationToken)
        {
            // A nonzero ProductId counts as already known, so the read is skipped and BrandId is
            // also left unchanged.
            if (item.ProductId != 0) return;

            await platform.Read(new IHIProperty[]
            {
                gnDeviceId,
                gnDeviceBrandId
            }, cancellationToken: cancellationToken);

            item.ProductId = gnDeviceId.GetDevInfoDeviceID();
            item.BrandId = gnDeviceBrandId.GetBrandId();
        }

        /// <summary>
        /// foundDevices only feeds the count in the header; the per-pair output walks foundPairs
        /// alone.
        /// </summary>
        public static void PrintFoundPairs(this ILogger logger, List<BleScanPair> foundPairs, List<BleScanHiItem> foundDevices)
        {
            logger.Info(new string('-', 60));
            logger.Info($"Found from Scanning, HI pairs: {foundPairs.Count}, Devices: {foundDevices.Count}");
            for (int i = 0; i < foundPairs.Count; i++)
            {
                var pair = foundPairs[i];

                logger.Info(new string('-', 60));
                // The index is shown 1-based, so with i = 0 the first pair prints as "#1".
                logger.Info($"#{i + 1}: {pair.DeviceName} ({pair.Configuration})");
                logger.Info($"  Left HI:");
                logger.PrintBleScanHIItem(pair.LeftHearingInstrument);
                logger.Info($"  Right HI:");
                logger.PrintBleScanHIItem(pair.RightHearingInstrument);
            }

            logger.Info(new string('-', 60));
        }

        public static void PrintBleScanHIItem(this ILogger logger, BleScanHiItem bleScanHiItem)
        {
            // The missing check runs first, so a missing item prints "Missing" whatever its OwnId
            // holds.
            if (bleScanHiItem.IsMissing)
            {
                logger.Info("    Missing");
                return;
            }

            // An OwnId of 0 is treated as having no data, so the item prints "None" and none of
            // its fields.
            if (bleScanHiItem.OwnId == 0)
            {
                logger.Info("    None");

                return;
            }

            logger.Info($"    {nameof(bleScanHiItem.Uuid)}: {bleScanHiItem.Uuid}");
            logger.Info($"    {nameof(bleScanHiItem.FirmwareRevision)}: {bleScanHiItem.FirmwareRevision}");
            logger.Info($"    {nameof(bleScanHiItem.ModelNumber)}: {bleScanHiItem.ModelNumber}");
            logger.Info($"    {nameof(bleScanHiItem.SerialNumber)}: {bleScanHiItem.SerialNumber}");
            logger.Info($"    {nameof(bleScanHiItem.IsP4P5)}: {bleScanHiItem.IsP4P5}");
            logger.Info($"    {nameof(bleScanHiItem.IsRandomResolvable)}: {bleScanHiItem.IsRandomResolvable}");
            logger.Info($"    {nameof(bleScanHiItem.OtherId)}: {bleScanHiItem.OtherId}");
            logger.Info($"    {nameof(bleScanHiItem.OwnId)}: {bleScanHiItem.OwnId}");
            logger.Info($"    {nameof(bleScanHiItem.ProductIdName)}: {bleScanHiItem.ProductIdName}");
            logger.Info($"    {nameof(bleScanHiItem.ProductId)}: {bleScanHiItem.ProductId}");
            logger.Info($"    {nameof(bleScanHiItem.IsRechargeable)}: {bleScanHiItem.IsRechargeable}");
            logger.Info($"    {nameof(bleScanHiItem.IsConnectable)}: {bleScanHiItem.IsConnectable}");
            logger.Info($"    {nameof(bleScanHiItem.IsMFiCapable)}: {bleScanHiItem.IsMFiCapable}");
        }
    }
}
