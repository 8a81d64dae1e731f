using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Query for the messages to the hearing instruments of a device.
    /// </summary>
    public class HIMessageModel
    {
        public string DeviceID { get; set; }
        public IEnumerable<HearingInstrumentDataModel> HearingInstruments { get; set; }
        public string MessageType { get; set; }
    }

    public class HIMessageCollection
    {
    }

    public class HIMessageStatusUpdateModel
    {
    }
}
