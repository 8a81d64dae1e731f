namespace SmartApp.Core
{
    /// <summary>
    /// List of external request types.
    /// </summary>
    public enum RequestType
    {
        Unknown,
        LoginCompleted,
        OpenUrl,
        OpenRedirectUrl,
        SeeTermsOfService,
        AccountCreationRequest
    };
}
