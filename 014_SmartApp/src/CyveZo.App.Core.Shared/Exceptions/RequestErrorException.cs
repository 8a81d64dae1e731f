/*
 * Exception wrapping a RequestError, using its Description as the message and keeping the whole
 * error for handlers.
 */
using System;
using SmartApp.Core.Services.Onboarding;

namespace SmartApp.Core.Exceptions
{
    public class RequestErrorException : Exception
    {
        public RequestError RequestError { get; }

        internal RequestErrorException(RequestError error)
            : base(error.Description)
        {
            RequestError = error;
        }
    }
}
