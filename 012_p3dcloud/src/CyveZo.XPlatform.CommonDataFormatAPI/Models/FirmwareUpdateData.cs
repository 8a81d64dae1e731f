using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// The firmware an update package brings: its version and the platform it is built for.
    /// </summary>
    public class FirmwareUpdateData
    {
        public string FirmwareVersion { get; set; }

        public AlgoPackage AlgoPlatform { get; set; }
    }
}
