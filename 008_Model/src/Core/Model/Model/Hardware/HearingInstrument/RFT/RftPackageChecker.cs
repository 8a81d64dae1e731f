/*
 * Decides whether a remote fine-tuning package can be applied to a hearing instrument by comparing
 * firmware versions and, for the data-model overload, device platforms. Both public CanApplyRft
 * overloads reject null inputs, parse the instrument revision with
 * HearingInstrumentInfo.GetTDIVersion and the package CDIVersion with Version.Parse, then check
 * major versions through AnyMajorRFTVersionBlockers. The data-model overload first picks the
 * package entry for the instrument's ear side and also requires a matching platform.
 */
using System;
using System.Linq;
using Common.Logging;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace Model
{
    public class RftPackageChecker
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<RftPackageChecker>();

        public static bool CanApplyRft(IHearingInstrument hearingInstrument, RemoteFineTuningPackageData remoteFineTuningPackageData)
        {
            if (hearingInstrument == null)
                throw new NullReferenceException("hearingInstrument can't be null");

            if (remoteFineTuningPackageData == null)
                throw new NullReferenceException("remoteFineTuningPackageData can't be null");

            logger.Trace("CanApplyRft: Parsing {0} to get hiFirmwareVersion", hearingInstrument.Info.FirmwareRevision);
            Version hiFirmwareVersion = HearingInstrumentInfo.GetTDIVersion(hearingInstrument.Info.FirmwareRevision);

            logger.Trace("CanApplyRft: Parsing {0} to get rftFirmwareVersion", remoteFineTuningPackageData.CDIVersion);
            // Version.Parse throws if CDIVersion is null or malformed; "2.5.1" parses to Major 2.
            Version rftFirmwareVersion = Version.Parse(remoteFineTuningPackageData.CDIVersion);

            // Only the major number is compared here and device names are ignored, so package 2.9
            // on instrument 2.1 passes while 3.0 on 2.9 is blocked.
            return !AnyMajorRFTVersionBlockers(rftFirmwareVersion, hiFirmwareVersion);
        }

        public static bool CanApplyRft(IHearingInstrument hearingInstrument, RemoteFineTuningDataModel remoteFineTuningData)
        {
            if (hearingInstrument == null)
                throw new NullReferenceException("hearingInstrument can't be null");

            if (remoteFineTuningData == null)
                throw new NullReferenceException("remoteFineTuningData can't be null");

            // Takes the first entry whose EarSide matches the instrument side; a null
            // HearingInstruments list also yields null and so reaches the throw below.
            var rftHearingInstrument = remoteFineTuningData.HearingInstruments?.Where(x => x.EarSide == ToEarSide(hearingInstrument.Side))?.FirstOrDefault();

            if (rftHearingInstrument == null)
                throw new NullReferenceException("The corresponding hearing instrument must be present on remoteFineTuningData.");

            logger.Trace("CanApplyRft: Parsing {0} to get hiFirmwareVersion", hearingInstrument.Info.FirmwareRevision);
            Version hiFirmwareVersion = HearingInstrumentInfo.GetTDIVersion(hearingInstrument.Info.FirmwareRevision);

            logger.Trace("CanApplyRft: Parsing {0} to get rftFirmwareVersion", rftHearingInstrument.CDIVersion);
            Version rftFirmwareVersion = Version.Parse(rftHearingInstrument.CDIVersion);

            // Unlike the package-data overload, this path also requires both device names to
            // resolve to the same platform.
            return CanApplyRft(rftFirmwareVersion, hiFirmwareVersion, rftHearingInstrument.DeviceName, hearingInstrument.Info.DeviceName);
        }

        private static bool CanApplyRft(Version rftFirmwareVersion, Version hiFirmwareVersion, string rftDeviceName, string hiDeviceName)
        {
            logger.Trace($"CanApplyRft: HI  | {hiFirmwareVersion} | {hiDeviceName}");
            logger.Trace($"CanApplyRft: RFT | {rftFirmwareVersion} | {rftDeviceName}");
            bool isBlocked = AnyMajorRFTVersionBlockers(rftFirmwareVersion, hiFirmwareVersion);
            bool isSamePlatform = IsSamePlatform(rftDeviceName, hiDeviceName);
            logger.Trace($"CanApplyRft: rftFirmwareVersion = {rftFirmwareVersion}, hiFirmwareVersion = {hiFirmwareVersion}, rftDeviceName = {rftDeviceName}, hiDeviceName = {hiDeviceName}, isBlocked = {isBlocked}, isSamePlatform = {isSamePlatform}");

            // True only when the majors match and the platforms match; either failing refuses the
            // package.
            return !isBlocked && isSamePlatform;
        }

        public static bool AnyMajorRFTVersionBlockers(string rftFirmwareRevision, string hiFirmwareRevision)
        {
            // The string overload delegates to TDIMajorAreEqual and inverts it, so true means the
            // package is blocked.
            bool result = !HearingInstrumentInfo.TDIMajorAreEqual(rftFirmwareRevision, hiFirmwareRevision);
            logger.Trace($"AnyMajorRFTVersionBlockers: {result}");
            return result;
        }

        public static bool AnyMajorRFTVersionBlockers(Version rftFirmwareVersion, Version hiFirmwareVersion)
        {
            // True means blocked, e.g. package 3.1 against instrument 2.9 gives 3 != 2, so true.
            bool result = (rftFirmwareVersion.Major != hiFirmwareVersion.Major);
            logger.Trace($"AnyMajorRFTVersionBlockers: {result}");
            return result;
        }

        static bool IsSamePlatform(string deviceName1, string deviceName2)
        {
            var hi1 = new ProductInformation(deviceName1);
            var hi2 = new ProductInformation(deviceName2);
            logger.Trace($"IsSamePlatform: comparing {hi1.Platform} to {hi2.Platform}");

            // Platform is taken from each device name by ProductInformation, so different device
            // names still pass when their platforms are equal.
            return hi1.Platform == hi2.Platform;
        }

        static EarSide ToEarSide(HearingInstrumentSide side)
        {
            switch (side)
            {
                case HearingInstrumentSide.Left:
                    return EarSide.Left;
                case HearingInstrumentSide.Right:
                    return EarSide.Right;
                default:
                    // Only Left and Right map to an ear side; any other value throws instead of
                    // matching no package entry.
                    throw new ArgumentOutOfRangeException(nameof(side));
            }
        }
    }
}
