using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Regional endpoints advertised by the discovery service for a country or a hearing instrument.
    /// </summary>
    public class GNOSEndpoints
    {
        public string CountryCode { get; set; }
        public string Environment { get; set; }
        public DateTimeOffset? ValidUntil { get; set; }
        public List<ServiceEndpoint> ServiceEndpoints { get; set; }
    }

    public class ServiceEndpoint
    {
        /// <summary>
        /// Name of the advertised service, e.g. urn:gnos:services.
        /// </summary>
        public string EndpointName { get; set; }
        public string EndpointUrl { get; set; }
        /// <summary>
        /// Date from which the endpoint is deprecated; null while it is active.
        /// </summary>
        public DateTimeOffset? DeprecationDate { get; set; }
    }
}
