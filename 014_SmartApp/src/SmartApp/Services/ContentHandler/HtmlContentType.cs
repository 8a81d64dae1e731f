/*
 * Identifies which HTML content page to show. The thirteen distinct pages are numbered from
 * Unknown (0) to TermsAgreement.
 */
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
        TermsAgreement,
        /// <summary>
        /// From here on every member is an alias of an earlier page. For example,
        /// WelcomeScreenWithCtc equals WelcomeWithoutOtc and EndUserLicenseAgreement equals
        /// Privacy. A switch cannot list an alias and its target as separate cases, because the
        /// compiler rejects duplicate case labels.
        /// </summary>
        TroubleShooting = Troubleshooting,
        About = AboutWithOtc,
        AboutWithoutOTC = AboutWithoutOtc,
        EndUserLicenseAgreement = Privacy,
        PostScanContentAgreement = TermsAgreement,
        Welcome = WelcomeWithOtc,
        WelcomeWithoutOTC = WelcomeWithoutOtc,
        ThirdPartySoftwareNotices = Attribution,
        ThirdPartySoftwareNoticesChina = AttributionChina,
        LiveAssistChecklist = RemoteLiveAssistChecklist,
        LiveAssistChecklistStart = RemoteLiveAssistChecklistStart,
        TermsOfAcceptance = TermsAgreement,
        WelcomeScreen = WelcomeWithOtc,
        WelcomeScreenWithCtc = WelcomeWithoutOtc,
        AboutCyveZoSmartAppOtc = AboutWithOtc,
        AboutCyveZoSmartApp = AboutWithoutOtc,
        LicenseAttributions = Attribution,
        LicenseAttributionsChina = AttributionChina
    }
}
