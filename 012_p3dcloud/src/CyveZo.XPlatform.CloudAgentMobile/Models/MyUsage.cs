/*
 * Describes usage records received from a device, each holding an ID, device ID, receive time,
 * description and package text, and MyUsageCollection wraps a list of them.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
    public class MyUsage
    {
        public string MyUsageID { get; set; }
        public string DeviceID { get; set; }
        public DateTimeOffset ReceivedDate { get; set; }
        public string Description { get; set; }
        public string MyUsagePackage { get; set; }
    }

    public class MyUsageCollection
    {
        /// <summary>
        /// A collection of MyUsage.
        /// </summary>
        public List<MyUsage> MyUsageList { get; set; }
    }
}
