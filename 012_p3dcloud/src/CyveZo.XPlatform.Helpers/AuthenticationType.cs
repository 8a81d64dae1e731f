namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// How a request to the cloud is authenticated.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>No authentication.</summary>
        None,
        /// <summary>Basic authentication with the base64 encoded license.</summary>
        BasicHeader,
        /// <summary>The token service itself (refresh of the token).</summary>
        SegmentToken,
        /// <summary>The access token, refreshed first when it has expired.</summary>
        SegmentSharedKey,
        /// <summary>The access token, as given.</summary>
        Certificate
    }
}
