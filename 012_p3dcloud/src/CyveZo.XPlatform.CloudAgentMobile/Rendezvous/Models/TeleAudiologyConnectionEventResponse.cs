using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models
{
    /// <summary>
    /// Reply to a connection event; when IsEventAllowed is false, Reasons may explain why, but it
    /// can also be null.
    /// </summary>
    public class TeleAudiologyConnectionEventResponse
    {
        /// <summary>
        /// Flag indicating whether 'Connectivity Status' Data Inquiry updates are allowed.
        /// It returns is false when a session is not available/exists (or) when a session exists but requesting device is not a participant of the session.
        /// </summary>
        public bool IsEventAllowed { get; set; }
        /// <summary>
        /// This parameter is a collection that may be filled with a set of reasons why an operation did not execute as expected. 
        /// </summary>
        public IDictionary<string, string> Reasons { get; set; }
    }
}
