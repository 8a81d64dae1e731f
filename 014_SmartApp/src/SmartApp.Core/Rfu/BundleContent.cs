/*
 * Groups distribution information, manifest information and firmware update package data into one
 * internal object. The three values are stored as given, with no null checks, and are read-only
 * afterwards.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace SmartApp.Core.Rfu
{
    /// <summary>
    /// Structured object containing the information required by DownloadedBundle
    /// </summary>
    class BundleContent
    {
        public BundleContent(DistributionInformation distributionInformation, ManifestInformation manifestInformation, FirmwareUpdatePackageData firmwareUpdatePackageData)
        {
            DistributionInformation = distributionInformation;
            ManifestInformation = manifestInformation;
            FirmwareUpdatePackageData = firmwareUpdatePackageData;
        }

        public DistributionInformation DistributionInformation { get; }

        public ManifestInformation ManifestInformation { get; }

        public FirmwareUpdatePackageData FirmwareUpdatePackageData { get; }
    }
}
