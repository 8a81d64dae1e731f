using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// distribution.json of a firmware update bundle: whether the update is released, and to which countries.
    /// </summary>
    public class DistributionInformation
    {
        public bool Enabled { get; set; }

        public List<string> ApprovedCountries { get; set; } = new List<string>();
    }
}
