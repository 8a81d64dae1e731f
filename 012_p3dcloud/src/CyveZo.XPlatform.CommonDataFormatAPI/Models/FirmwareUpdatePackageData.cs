namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// The package entry of a firmware update bundle.
    /// </summary>
    public class FirmwareUpdatePackageData
    {
        public FirmwareUpdateData FirmwareData { get; set; }
    }
}
