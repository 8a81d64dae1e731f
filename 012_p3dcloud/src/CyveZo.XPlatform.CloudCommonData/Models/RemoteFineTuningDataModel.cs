/*
 * Shapes remote fine tuning data exchanged with the cloud. One fine tuning carries its identifier,
 * an accepted or rejected status, the hearing instruments it concerns, the dispenser message and
 * its package as text. The collection type and the ratings type each wrap only a list.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class RemoteFineTuningDataModel
    {
        public string RFTID { get; set; }
        public RFTStatus RFTStatus { get; set; }
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
        /// <summary>
        /// Dispenser message of the remote fine tuning.
        /// </summary>
        public string Description { get; set; }
        public string PackageData { get; set; }
    }

    public class RemoteFineTuningDataModelCollection
    {
        public List<RemoteFineTuningDataModel> RFTs { get; set; }
    }

    public class RemoteFineTuningRatingsModel
    {
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
