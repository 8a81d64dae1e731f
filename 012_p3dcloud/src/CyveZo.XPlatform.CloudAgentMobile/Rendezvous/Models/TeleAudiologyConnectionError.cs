/*
 * Carries a tele-audiology connection error for reporting: each ear's HIID and Bluetooth address,
 * the session and connection IDs, and an error code with description.
 */
namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models
{
    public class TeleAudiologyConnectionError
    {
        public string RightHIID { get; set; }
        public string RightBTAddress { get; set; }
        public string LeftHIID { get; set; }
        public string LeftBTAddress { get; set; }
        public string SessionID { get; set; }
        public string ConnectionID { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }
}
