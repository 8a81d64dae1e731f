using System;
using System.Net;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// A cloud operation that failed, with the HTTP status it failed with.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
