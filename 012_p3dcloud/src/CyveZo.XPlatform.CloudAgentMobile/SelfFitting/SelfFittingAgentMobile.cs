/*
 * Posts a self-fitting package string to the self-fitting endpoint on behalf of SelfFittingAgent.
 * The constructor throws ServiceException with BadRequest when HttpHelperMethods.BaseURI is blank,
 * and otherwise clears the last service response. SubmitSelfFittingDataAsync sends the content
 * with the CloudAgent access token and certificate authentication, and reports true only for a
 * non-null successful response. Dispose just marks the instance disposed.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Helpers;

using System.Net;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.CloudAgentMobile.SelfFitting
{
   internal class SelfFittingAgentMobile : System.IDisposable
   {
      private bool disposedValue = false; // To detect redundant calls

      public SelfFittingAgentMobile()
      {
         if (string.IsNullOrWhiteSpace(HttpHelperMethods.BaseURI))
         {
            throw new ServiceException(HttpStatusCode.BadRequest, "CloudAgent.SetBaseURI method should be called by passing Cloud Service URL before performing any operations");
         }
         HttpHelperMethods.ClearLastServiceResponse();
      }

      internal async Task<bool> SubmitSelfFittingDataAsync(string packageContent)
      {
         var result = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(CloudAgent._Token.AccessToken, AuthenticationType.Certificate, SelfFittingEndpoints.Fitting, packageContent);
         return HttpHelperMethods.ValidateAndThrow<bool>(result != null && result.IsSuccess());
      }

      #region IDisposable Support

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
