using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class RemoteServiceRequestDataModel
    {
        /// <summary>
        /// Reply of the cloud to a submitted remote service request.
        /// </summary>
        public string AutoReplyMsg { get; set; }
    }

    public class RemoteServiceRequestDataModelCollection
    {
        public List<RemoteServiceRequestDataModel> RSRs { get; set; }
    }
}
