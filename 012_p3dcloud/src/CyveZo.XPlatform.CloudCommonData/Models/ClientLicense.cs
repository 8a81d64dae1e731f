namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class ClientLicense
    {
        public string License { get; set; }
        public bool IsRenewal { get; set; }
        public ClientID ClientID { get; set; }
    }

    /// <summary>
    /// Request for a client license; each kind of client names itself.
    /// </summary>
    public abstract class ClientLicenseRequestModel
    {
        public abstract ClientID ClientID { get; }
    }
}
