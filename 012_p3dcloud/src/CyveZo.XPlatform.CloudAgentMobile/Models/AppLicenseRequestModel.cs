/*
 * Specializes the client license request for the mobile app, fixing ClientID to MobileApp and
 * carrying a list of hearing instrument data.
 */
using System.Collections.Generic;

using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
    public class AppLicenseRequestModel : ClientLicenseRequestModel
    {
        public override ClientID ClientID => ClientID.MobileApp;
        /// <summary>
        /// Added support for multiple HIs
        /// </summary>
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
