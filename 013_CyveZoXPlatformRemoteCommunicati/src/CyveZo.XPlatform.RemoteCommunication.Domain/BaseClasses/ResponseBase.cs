using System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// The answer to the command with the same <see cref="Id"/>.
    /// </summary>
    public class ResponseBase
    {
        public ResponseBase()
        {
        }

        public ResponseBase(ResponseErrors error, string errorMessage)
        {
            Error = error;
            ErrorMessage = errorMessage;
        }

        public Guid Id { get; set; }

        public ResponseErrors Error { get; set; }

        public string ErrorMessage { get; set; }
    }
}
