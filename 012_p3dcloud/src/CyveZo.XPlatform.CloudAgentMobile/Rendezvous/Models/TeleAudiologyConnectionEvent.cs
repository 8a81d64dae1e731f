using System.Collections.Generic;

using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models
{
    public class TeleAudiologyConnectionEvent
    {
        /// <summary>
        /// A globally unique identifier (GUID) string for the session.
        /// </summary>
        public string SessionID { get; set; }
        /// <summary>
        /// Identifies the reporting device, separate from the session it belongs to.
        /// </summary>
        public string DeviceID { get; set; }
        /// <summary>
        /// Connection status of Tele-Audiology session- Active, Failed, Paused, Stopped
        /// </summary>
        public TAAppConnectionStatus Status { get; set; }
        /// <summary>
        /// Reason code why the connection event was rejected.
        /// </summary>
        public TAAppRejectedReasonCode RejectedReason { get; set; }
        /// <summary>
        /// Instruments in this event, using the rendezvous HIDataModel rather than the common-data
        /// model.
        /// </summary>
        public List<HIDataModel> HearingInstruments { get; set; }
    }
}
