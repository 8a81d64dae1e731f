using System;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Token issued by the Token Service for accessing the cloud services.
    /// </summary>
    public class Token
    {
        /// <summary>
        /// Token sent with every cloud operation.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Token used to get a new access token once it has expired.
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Time at which the access token expires.
        /// </summary>
        public DateTimeOffset ExpiresOn { get; set; }

        /// <summary>
        /// True when the access token has expired by the device's clock.
        /// </summary>
        public bool IsExpired => IsTokenExpired(DateTime.UtcNow);

        /// <summary>
        /// True when the access token has expired at the given UTC time (e.g. the server's time).
        /// </summary>
        public bool IsTokenExpired(DateTime utcNow)
        {
            return ExpiresOn.UtcDateTime <= utcNow;
        }
    }
}
