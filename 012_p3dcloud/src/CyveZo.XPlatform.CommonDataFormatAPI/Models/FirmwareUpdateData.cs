using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// The firmware an update package brings: its version, the platform it is built for, the certificate the
    /// instrument checks the image against (base64) and the image (base64).
    /// </summary>
    public class FirmwareUpdateData
    {
        public string FirmwareVersion { get; set; }

        public AlgoPackage AlgoPlatform { get; set; }

        public string Certificate { get; set; }

        public string Image { get; set; }
    }
}
