/*
 * Wraps the rendezvous service calls for tele-audiology sessions. Each public static method in
 * RendezvousAgent builds a short-lived RendezvousAgentMobile, awaits the matching internal method
 * and disposes the instance. The constructor refuses to run until HttpHelperMethods.BaseURI is
 * set, and it clears the last stored service response so every call starts fresh. Each internal
 * method sends the access token from CloudAgent._Token with certificate authentication to an
 * RDVEndPoints path through HttpHelperMethods. Three methods pass their results through
 * ValidateAndThrow, while the connection-event method builds its own response object from the raw
 * ServiceResponse.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.ModelData;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous
{
    /// <summary>
    /// Public entry point; callers never touch RendezvousAgentMobile, and each method opens and
    /// disposes one instance per call.
    /// </summary>
    public static class RendezvousAgent
    {

        /// <summary>
        /// Reports a session connection error; the result is true only when the POST returned a
        /// response that reports success.
        /// </summary>
        public static async Task<bool> NotifyTeleAudiologyConnectionErrorsAsync(TeleAudiologyConnectionError sessionError)
        {
            var retVal = false;
            // The constructor throws ServiceException before any request when the base URI is
            // missing, so the body of this block never runs in that case.
            using (var _RendezvousAgent = new RendezvousAgentMobile())
            {
                retVal = await _RendezvousAgent.NotifyTeleAudiologyConnectionErrorsAsync(sessionError);
            }
            return retVal;
        }

        /// <summary>
        /// To Get current Tele-Audiology Mode in HI based on the provided HIID and BTAddress.
        /// </summary>
        /// <param name="rightHIID"></param>
        /// <param name="rightBTAddress"></param>
        /// <param name="leftHIID"></param>
        /// <param name="leftBTAddress"></param>
        /// <returns>Returns HIDataModelCollection</returns>
        public static async Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress)
        {
            HIDataModelCollection retVal = null;
            using (var _RendezvousAgent = new RendezvousAgentMobile())
            {
                retVal = await _RendezvousAgent.GetLiveAssistanceStatusAsync(rightHIID, rightBTAddress, leftHIID, leftBTAddress);
            }
            return retVal;
        }

        /// <summary>
        /// To Get Live Assistance (TA) Session Status for the Device based on Session ID.
        /// </summary>
        /// <param name="sessionID">A globally unique identifier (GUID) string for the session.</param>
        /// <param name="rightHI">A hearing instrument that is used in the HA to HI communication session for the right ear.</param>
        /// <param name="leftHI">A hearing instrument that is used in the HA to HI communication session for the left ear.</param>
        /// <returns>Returns TeleAudiologySessionStatus</returns>
        public static async Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, HIDataModel rightHI, HIDataModel leftHI)
        {
            TeleAudiologySessionStatus retVal = null;
            using (var _RendezvousAgent = new RendezvousAgentMobile())
            {
                retVal = await _RendezvousAgent.GetLiveAssistanceSessionStatusAsync(sessionID, rightHI, leftHI);
            }
            return retVal;
        }

        /// <summary>
        /// To send a request for Connection event. (Sync/Resume/Pause/Stop)
        /// </summary>
        /// <param name="connectionEvent">TeleAudiologyConnectionEvent raised from Device App based on the connection status (Successful,active,failed,paused,stopped).</param>
        /// <returns>true/false for the corresponding connection event</returns>
        public static async Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent)
        {
            TeleAudiologyConnectionEventResponse retVal = null;
            using (var _RendezvousAgent = new RendezvousAgentMobile())
            {
                // Unlike the other calls, this result is not passed through ValidateAndThrow, so a
                // failed PUT comes back as a response with IsEventAllowed false rather than going
                // through that check.
                retVal = await _RendezvousAgent.NotifyLiveAssistanceConnectionEventAsync(connectionEvent);
            }
            return retVal;
        }

    }

    /// <summary>
    /// Instance worker behind RendezvousAgent; it holds no connection, and Dispose only sets a
    /// flag.
    /// </summary>
    internal class RendezvousAgentMobile : System.IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call so later calls do nothing further.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls
        private const string _DateFormat = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// Throws ServiceException carrying BadRequest when BaseURI is null, empty or whitespace;
        /// the message says CloudAgent.SetBaseURI must run first.
        /// </summary>
        public RendezvousAgentMobile()
        {
            if (string.IsNullOrWhiteSpace(XPlatform.Helpers.HttpHelperMethods.BaseURI))
            {
                throw new XPlatform.Helpers.ServiceException(System.Net.HttpStatusCode.BadRequest, "CloudAgent.SetBaseURI method should be called by passing Cloud Service URL before performing any operations");
            }
            // Runs on every construction, so each facade call starts with the last service
            // response cleared.
            XPlatform.Helpers.HttpHelperMethods.ClearLastServiceResponse();
        }

        internal async System.Threading.Tasks.Task<bool> NotifyTeleAudiologyConnectionErrorsAsync(TeleAudiologyConnectionError sessionError)
        {
            // POSTs the error model to the session error path with the current access token and
            // certificate authentication.
            var result = await Helpers.HttpHelperMethods.PostDataAsync<TeleAudiologyConnectionError, XPlatform.Helpers.ServiceResponse>(CloudAgent._Token.AccessToken, XPlatform.Helpers.AuthenticationType.Certificate, RDVEndPoints.TeleAudiologySessionError, sessionError);
            // A null response counts as failure; ValidateAndThrow receives the combined flag.
            return XPlatform.Helpers.HttpHelperMethods.ValidateAndThrow<bool>(result != null && result.IsSuccess());
        }

        internal async Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress)
        {
            // All four keys are always added, whatever their values; unlike the session query
            // below, no ear's pair is ever left out.
            var qryString = new Dictionary<string, string>
            {
                {"rightHIID", rightHIID },
                {"rightBTAddress", rightBTAddress },
                {"leftHIID", leftHIID },
                {"leftBTAddress", leftBTAddress }
            };
            return XPlatform.Helpers.HttpHelperMethods.ValidateAndThrow<HIDataModelCollection>(await Helpers.HttpHelperMethods.GetDataAsync<HIDataModelCollection>(CloudAgent._Token.AccessToken, XPlatform.Helpers.AuthenticationType.Certificate, RDVEndPoints.LiveAssistanceStatus, qryString));
        }

        internal async Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, HIDataModel rightHI, HIDataModel leftHI)
        {
            // SessionID is always sent, and each ear's HIID and BTAddress pair is added only when
            // that HIDataModel is non-null. For example, a null rightHI with a set leftHI gives
            // SessionID, LeftHIID and LeftBTAddress.
            var qryString = new Dictionary<string, string>();
            qryString.Add("SessionID", sessionID);
            if (rightHI != null)
            {
                qryString.Add("RightHIID", rightHI.HIID);
                qryString.Add("RightBTAddress", rightHI.BTAddress);
            }
            if (leftHI != null)
            {
                qryString.Add("LeftHIID", leftHI.HIID);
                qryString.Add("LeftBTAddress", leftHI.BTAddress);
            }
            // Uses the same TeleAudiologySession path as the connection-event PUT below, read here
            // with GET.
            return XPlatform.Helpers.HttpHelperMethods.ValidateAndThrow<TeleAudiologySessionStatus>(await Helpers.HttpHelperMethods.GetDataAsync<TeleAudiologySessionStatus>(CloudAgent._Token.AccessToken, XPlatform.Helpers.AuthenticationType.Certificate, RDVEndPoints.TeleAudiologySession, qryString));
        }

        internal async Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionInfo)
        {
            // Created up front so a null PUT result still returns an object, with IsEventAllowed
            // false and Reasons null.
            var connectionEventResponse = new TeleAudiologyConnectionEventResponse();
            // PUTs the event to the session path; the returned ServiceResponse is translated into
            // the response model below.
            var connectionStatus = await Helpers.HttpHelperMethods.PutDataAsync<TeleAudiologyConnectionEvent, XPlatform.Helpers.ServiceResponse>(CloudAgent._Token.AccessToken, XPlatform.Helpers.AuthenticationType.Certificate, RDVEndPoints.TeleAudiologySession, connectionInfo);
            if (connectionStatus != null)
            {
                // Reasons starts empty so the status entry can be added even when the service
                // sends no messages.
                connectionEventResponse.Reasons = new Dictionary<string, string>();
                connectionEventResponse.IsEventAllowed = connectionStatus.IsSuccess();
                if (connectionStatus.Messages != null && connectionStatus.Messages.Count > 0)
                {
                    // Non-empty service messages become Reasons itself, so the status entry below
                    // goes into that same collection.
                    connectionEventResponse.Reasons = connectionStatus.Messages;
                }
                // A positive Status is stored as its ToString text under the key HttpStatusCode,
                // next to any service messages.
                if (connectionStatus.Status > 0)
                {
                    connectionEventResponse.Reasons.Add("HttpStatusCode", connectionStatus.Status.ToString());
                }
            }
            return connectionEventResponse;
        }

        #region IDisposable Support

        /// <summary>
        /// Only flips disposedValue; nothing else is released, and the disposing argument is not
        /// read.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
