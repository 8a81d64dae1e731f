using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class HearingInstrumentDataModel
    {
        /// <summary>
        /// HOAID of the right or left hearing instrument.
        /// </summary>
        public string HIID { get; set; }
        /// <summary>
        /// Bluetooth Address of the right or left hearing instrument.
        /// </summary>
        public string BTAddress { get; set; }
        /// <summary>
        /// This would be last fitted setID of the customer
        /// </summary>
        public uint LastFittedID { get; set; }
        public EarSide EarSide { get; set; }
        public string CDIVersion { get; set; }
        public string DeviceName { get; set; }
    }

    public class HearingInstrumentDataModelCollection
    {
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
