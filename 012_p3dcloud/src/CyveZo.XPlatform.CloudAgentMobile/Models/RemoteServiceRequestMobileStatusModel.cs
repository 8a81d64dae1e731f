using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
    /// <summary>
    /// Status report for one remote service request, keyed by RSRID; unset properties stay null or
    /// the enum's zero value.
    /// </summary>
    public class RemoteServiceRequestMobileStatusModel
    {
        /// <summary>
        /// RSR ID sent by Device App
        /// </summary>
        public string RSRID { get; set; }

        /// <summary>
        /// RSR Status.
        /// </summary>
        public RSRStatus RSRStatus { get; set; }

        /// <summary>
        /// RSR Package Mobile Built from RSR Status.
        /// </summary>
        public string RSRPackage { get; set; }

        /// <summary>
        /// Dispenser Message
        /// </summary>
        public string DispenserMsg { get; set; }
    }
}
