namespace SmartApp.Core.Services.ContentHandler
{
    public enum HtmlContentType
    {
        Unknown,
        Troubleshooting,
        TermsOfUse,
        AboutWithOtc,
        AboutWithoutOtc,
        Privacy,
        WelcomeWithOtc,
        WelcomeWithoutOtc,
        Attribution,
        AttributionChina,
        RemoteLiveAssistChecklistStart,
        RemoteLiveAssistChecklist,
        TermsAgreement
    }
}
