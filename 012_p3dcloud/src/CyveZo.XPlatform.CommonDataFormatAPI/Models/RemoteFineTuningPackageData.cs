namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// A remote fine tuning package as the cloud delivers it: the authentication package and the encrypted
    /// fitting (both base64), and the interface versions the fitting was made for.
    /// </summary>
    public class RemoteFineTuningPackageData
    {
        public string RFTInitialAuthenticationPackage { get; set; }

        public string PayLoadContent { get; set; }

        public string FDIVersion { get; set; }

        public string CDIVersion { get; set; }
    }
}
