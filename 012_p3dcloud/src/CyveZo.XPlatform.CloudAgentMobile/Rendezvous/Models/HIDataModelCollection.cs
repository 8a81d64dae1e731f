/*
 * Wraps the HIDataModel list that the live-assistance status query returns.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models
{
    public class HIDataModelCollection
    {
        public List<HIDataModel> HIs { get; set; }
    }
}
