using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Callano.Bas.Analytics.Apis.Interfaces
{
    /// <summary>
    /// This interface to execute Analytics API service, programmatically.
    /// Use this interface to interact between service to perform analytics logging trail.
    /// In general, we not use this interface for vital transaction.
    /// We use for API's event or messages logging purpose only.
    /// </summary>
    public interface IApiService 
    {
        /// <param name="message">
        /// Current operation or message level.
        /// </param>
        Task<HttpResponseMessage> AddLogAsync(string message);


        /// <param name="exception">
        /// Current exception while processing the code.
        /// </param>
        /// <param name="message">
        /// Prompt current message or operation before the exception occure.
        /// </param>
        void AddException(Exception exception, string message);
    }
}
