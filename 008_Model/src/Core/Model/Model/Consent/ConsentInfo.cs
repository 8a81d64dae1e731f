/*
 * Plain data for one consent record: origin, given flags, dates, HTML body and footer, status, and
 * the checkboxes shown with it.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData;

namespace Model.Consent
{
    public class ConsentInfo
    {
        public string ConsentId { get; set; }
        public ConsentOrigin Origin { get; set; }
        public bool IsConsentGiven { get; set; }
        public bool IsAnalyticsGiven { get; set; }
        public DateTimeOffset Date { get; set; }
        public DateTimeOffset ExpirationDate { get; set; }
        public string BodyHtml { get; set; }
        public string FooterHtml { get; set; }
        /// <summary>
        /// Starts as an empty list and can be replaced only inside the class, so callers fill it in
        /// place.
        /// </summary>
        public List<ConsentCheckboxInfo> Checkboxes { get; private set; } = new List<ConsentCheckboxInfo>();
        public ConsentStatus Status { get; set; }
        public bool IsNewVersionAvailable { get; set; }
    }
}
