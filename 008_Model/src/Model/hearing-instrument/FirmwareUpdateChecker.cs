/*
 * Decides whether a firmware update package may be applied to a hearing instrument.
 * CanApplyFirmwareUpdate runs three checks in order: the RFU flag, unless the instrument qualifies
 * to skip it, then the TDI major version, then the algorithm platform. Version comparisons are
 * delegated to HearingInstrumentInfo, and the class keeps no state beyond its logger.
 */
using Common.Logging;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;

namespace Model
{
    public class FirmwareUpdateChecker
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<FirmwareUpdateChecker>();

        /// <summary>
        /// Returns the first failed check as an exception that is not thrown, or null when the
        /// update may go ahead, so callers must inspect the result rather than catch.
        /// </summary>
        public static Exception CanApplyFirmwareUpdate(IHearingInstrument hearingInstrument, FirmwareUpdateData firmwareUpdateData)
        {
            logger.Trace($"CanApplyFirmwareUpdate: HI | {hearingInstrument.Info.FirmwareRevision} | {hearingInstrument.Info.DeviceName} | {hearingInstrument.IsRFUEnabled}");
            logger.Trace($"CanApplyFirmwareUpdate: FW | {firmwareUpdateData.FirmwareVersion} | {firmwareUpdateData.AlgoPlatform}");

            // The RFU flag is consulted only when the instrument cannot update regardless of it.
            if (!CanApplyRfuRegardlessOfRfuFlag(hearingInstrument) && !hearingInstrument.IsRFUEnabled)
            {
                return new InvalidOperationException("RFU is not possible because RFU must be enabled on hearing instrument");
            }

            // A differing TDI major version blocks the update; the minor-version blockers are not
            // checked on this path.
            if (AnyMajorRFUVersionBlockers(firmwareUpdateData.FirmwareVersion, hearingInstrument.Info.FirmwareRevision))
            {
                return new InvalidOperationException("RFU is not possible because major version on HI is different from the one provided in the update package. firmwareUpdateData.FirmwareVersion=" + firmwareUpdateData.FirmwareVersion + ", hearingInstrument.Info.FirmwareRevision=" + hearingInstrument.Info.FirmwareRevision);
            }

            if (!IsSameAlgoPlatform(hearingInstrument, firmwareUpdateData))
            {
                return new InvalidOperationException("RFU is not possible because AlgoPlatform on HI and in update package is not identical.");
            }

            return null;
        }

        public static bool CanApplyRfuRegardlessOfRfuFlag(IHearingInstrument hearingInstrument)
        {
            // A null instrument gives false.
            if (hearingInstrument == null)
            {
                return false;
            }

            // dooku+ always supports RFU regardless of RFU flag on HI
            if (!hearingInstrument.Info.IsAtLeastDooku)
            {
                return false;
            }

            // D1 pre version 40.00 can only go RFU if RFU enabled , but does not corrupt data if RFU is disabled.
            if (hearingInstrument.Info.IsD1)
            {
                var fwVersion = HearingInstrumentInfo.GetFirmwareVersion(hearingInstrument.Info.FirmwareRevision);
                // Example: a parsed version of 0.38 or 0.40 returns false, while 0.41 or any
                // nonzero major falls through to true.
                if (fwVersion.Major == 0 && fwVersion.Minor <= 40)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsSameAlgoPlatform(IHearingInstrument hearingInstrument, FirmwareUpdateData firmwareUpdateData)
        {
            ProductInformation pi = new ProductInformation(hearingInstrument.Info.DeviceName);
            logger.Trace($"IsSameAlgoPlatform comparing {pi.Platform} to {firmwareUpdateData.AlgoPlatform}");
            // The instrument's platform is derived from its device name and compared with the
            // package platform after converting that to the same type.
            return pi.Platform == firmwareUpdateData.AlgoPlatform.ToProductInformationPlatform();
        }

        public static bool AnyRFUVersionBlockers(string rfuFirmwareRevision, string hiFirmwareRevision)
        {
            // True if either the minor or the major check finds a blocker.
            return AnyMinorRFUVersionBlockers(rfuFirmwareRevision, hiFirmwareRevision) || AnyMajorRFUVersionBlockers(rfuFirmwareRevision, hiFirmwareRevision);
        }

        public static bool AnyMinorRFUVersionBlockers(string rfuFirmwareRevision, string hiFirmwareRevision)
        {
            // Reports a blocker only when the TDI minors and the CDI version both match the
            // instrument's; any TDI minor difference returns false at once.
            if (!HearingInstrumentInfo.TDIMinorsAreEqual(rfuFirmwareRevision, hiFirmwareRevision))
            {
                return false;
            }

            if (HearingInstrumentInfo.CDIVersionIsEqual(rfuFirmwareRevision, hiFirmwareRevision))
            {
                return true;
            }

            return false;
        }

        public static bool AnyMajorRFUVersionBlockers(string rfuFirmwareRevision, string hiFirmwareRevision)
        {
            // True whenever the TDI majors differ.
            if (HearingInstrumentInfo.TDIMajorAreEqual(rfuFirmwareRevision, hiFirmwareRevision))
            {
                return false;
            }

            return true;
        }
    }
}
