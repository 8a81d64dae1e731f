using System.Collections.Generic;

using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
    public class MobileInitializationInfo
    {
        /// <summary>
        /// Flag - Denote whether the device has turned on the preference to receive ROS messages.
        /// </summary>
        public bool GlobalROSIndicator { get; set; }
        /// <summary>
        /// Flag - Denote whether the device has turned on the preference to receive RFU messages.
        /// </summary>
        public bool GlobalRFUIndicator { get; set; }
        /// <summary>
        /// Hearing instrument data sent with the initialization info; it is null unless set,
        /// because no empty list is created.
        /// </summary>
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
        public ConsentModel Consent { get; set; }
    }
}
