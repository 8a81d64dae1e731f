/*
 * Saves transducer details to the cloud by posting a payload string that the application builds.
 * The public static SaveTransducerDetailsAsync creates one TransducerAgentMobile per call, awaits
 * its POST and disposes it. The worker's constructor throws ServiceException with BadRequest when
 * HttpHelperMethods.BaseURI is blank, and otherwise clears the last service response. The POST
 * carries the CloudAgent access token with certificate authentication, and only a non-null
 * successful response counts as true.
 */
using System.Threading.Tasks;


namespace CyveZo.XPlatform.CloudAgentMobile.Transducer
{
    public static class TransducerAgent
    {
        /// <summary>
        /// This method save the transducer information to cloud.
        /// </summary>
        /// <param name="payload">payload need to be built at application level</param>
        /// <returns>success - returns true and the transducer detail is saved to cloud</returns>
        public static async Task<bool> SaveTransducerDetailsAsync(string payload)
        {
            var retVal = false;
            using (var _TansducerAgent = new TransducerAgentMobile())
            {
                retVal = await _TansducerAgent.SaveTransducerDetailsAsync(payload);
            }
            return retVal;
        }
    }

    internal class TransducerAgentMobile : System.IDisposable
    {
        private bool disposedValue = false; // To detect redundant calls

        public TransducerAgentMobile()
        {
            if (string.IsNullOrWhiteSpace(XPlatform.Helpers.HttpHelperMethods.BaseURI))
            {
                throw new XPlatform.Helpers.ServiceException(System.Net.HttpStatusCode.BadRequest, "CloudAgent.SetBaseURI method should be called by passing Cloud Service URL before performing any operations");
            }
            XPlatform.Helpers.HttpHelperMethods.ClearLastServiceResponse();
        }

        internal async System.Threading.Tasks.Task<bool> SaveTransducerDetailsAsync(string payload)
        {
            var result = await Helpers.HttpHelperMethods.PostDataAsync<string, XPlatform.Helpers.ServiceResponse>(CloudAgent._Token.AccessToken, XPlatform.Helpers.AuthenticationType.Certificate, TransducerEndPoints.Transducer, payload);
            // A null response is treated as failure before ValidateAndThrow sees the flag.
            return XPlatform.Helpers.HttpHelperMethods.ValidateAndThrow<bool>(result != null && result.IsSuccess());
        }

        #region IDisposable Support

        /// <summary>
        /// Only marks the instance disposed; nothing is released.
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
