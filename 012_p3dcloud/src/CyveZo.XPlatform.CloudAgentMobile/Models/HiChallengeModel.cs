/*
 * Pairs a hearing instrument ID with a challenge string.
 */
namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
    public class HiChallengeModel
    {
        public string HIID { get; set; }
        public string Challenge { get; set; }
    }
}
