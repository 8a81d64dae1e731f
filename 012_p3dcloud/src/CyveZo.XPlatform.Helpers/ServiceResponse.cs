using System.Collections.Generic;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// Answer of the cloud to an operation that returns no data.
    /// </summary>
    public class ServiceResponse
    {
        /// <summary>
        /// HTTP status code of the operation.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Reasons why the operation did not execute as expected.
        /// </summary>
        public IDictionary<string, string> Messages { get; set; }

        public bool IsSuccess()
        {
            return Status >= 200 && Status < 300;
        }
    }
}
