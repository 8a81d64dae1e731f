using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// manifest.json of a firmware update bundle: the firmware it brings, the firmware it can replace,
    /// and the instruments it is for.
    /// </summary>
    public class ManifestInformation
    {
        public string ReleasedFirmwareVersion { get; set; }

        public List<string> UpdateableFirmwareVersions { get; set; } = new List<string>();

        public string CompanyIdentifier { get; set; }

        public string ProductType { get; set; }

        public string ProductModel { get; set; }

        public string HardwarePlatform { get; set; }
    }
}
