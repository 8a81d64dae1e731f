/*
 * Keeps the single Connectivity instance that every checker reads.
 * LoadHearingInstrumentCheckerJson replaces it as a whole.
 */
using System.Collections.Generic;
using System.Linq;


namespace Model
{
    public static class HearingInstrumentCheckerJSON
    {
        public static Connectivity HearingInstrumentCheckerData { get; set; }

        public static void LoadHearingInstrumentCheckerJson(Connectivity JSON)
        {
            HearingInstrumentCheckerData = JSON;
        }

        /// <summary>
        /// True when the configured platforms include Palpatine4 or Palpatine5. Data must be loaded
        /// before this is read.
        /// </summary>
        public static bool AppSupportsP4P5
        {
            get =>
                HearingInstrumentCheckerData.ProductInformationPlatform.Any(
                    p => p == ProductInformationPlatform.Palpatine4 || p == ProductInformationPlatform.Palpatine5);
        }

        public static List<System.Guid> Services
        {
            // Returns the loaded list itself, not a copy.
            get => HearingInstrumentCheckerData.ServiceUUID;
        }
    }
}
