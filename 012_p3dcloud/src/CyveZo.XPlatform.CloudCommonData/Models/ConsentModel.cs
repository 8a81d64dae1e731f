/*
 * A user's answer to one consent: its identifier, accepted or declined status, and optional
 * consents as one text.
 */
namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class ConsentModel
    {
        public string ConsentID { get; set; }
        public ConsentStatus Status { get; set; }
        public string OptionalConsents { get; set; }
    }
}
