namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models
{
    /// <summary>
    /// Describes one hearing instrument, right or left; lists of these carry both sides.
    /// </summary>
    public class HIDataModel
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
        /// Serial number of the right or left hearing instrument.
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// To verify Tele-Audiology mode is enabled in the respective app
        /// </summary>
        public bool IsLAEnabled { get; set; }

        /// <summary>
        /// This would be last fitted setID of the customer
        /// </summary>
        public uint LastFittedID { get; set; }
    }
}
