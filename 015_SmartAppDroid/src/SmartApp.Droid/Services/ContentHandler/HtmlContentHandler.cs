using System;
using System.IO;
using Android.Content.Res;
using SmartApp.Core.Services.ContentHandler;
using SmartApp.Core.Services.Connection;

namespace SmartApp.View.Droid.Services.ContentHandler
{
    public class HtmlContentHandler : HtmlContentHandlerBase
    {
        private const string ANDROID_ASSETS_PREFIX = "file:///android_asset/";
        /// <summary>
        /// Opens the bundled asset files that Load reads.
        /// </summary>
        private readonly AssetManager assetManager;

        public HtmlContentHandler(AssetManager assetManager)
        {
            this.assetManager = assetManager;
        }

        public override string BaseUrlFor(HtmlContentType type)
        {
            // No setting is passed, so the default ContentSetting value decides the
            // troubleshooting file name here. Other types ignore the setting.
            return new Uri(ANDROID_ASSETS_PREFIX + FilePathFor(type, default(ContentSetting))).ToString();
        }

        public override string Load(HtmlContentType type, ContentSetting deviceType)
        {
            // The whole asset is read into one string, and both the stream and the reader are
            // disposed before returning.
            using (var file = assetManager.Open(FilePathFor(type, deviceType)))
            using (var reader = new StreamReader(file))
            {
                return reader.ReadToEnd();
            }
        }

        private string FilePathFor(HtmlContentType type, ContentSetting deviceType)
        {
            switch (type)
            {
                case HtmlContentType.TermsOfUse:
                    return "Content/Html/Information/terms_of_use_en-gb.html";
                case HtmlContentType.TroubleShooting:
                    // The setting's name is lowercased, so a setting whose name is "Alpha"
                    // resolves to Content/Html/Troubleshooting/alpha.html.
                    return "Content/Html/Troubleshooting/" + deviceType.ToString().ToLowerInvariant() + ".html";
                case HtmlContentType.About:
                    return "Content/Html/Information/about_en-gb.html";
                case HtmlContentType.AboutWithoutOTC:
                    return "Content/Html/Information/about_without_OTC_en-gb.html";
                case HtmlContentType.EndUserLicenseAgreement:
                    return "Content/Html/Information/privacy_en-gb.html";
                case HtmlContentType.PostScanContentAgreement:
                    return "Content/Html/Information/termsagreement_en-gb.html";
                case HtmlContentType.Welcome:
                    return "Content/Html/Information/welcome_en-gb.html";
                case HtmlContentType.WelcomeWithoutOTC:
                    return "Content/Html/Information/welcome_without_OTC_en-gb.html";
                case HtmlContentType.ThirdPartySoftwareNotices:
                    return "Content/Html/Information/attribution_en-gb.html";
                case HtmlContentType.ThirdPartySoftwareNoticesChina:
                    return "Content/Html/Information/attribution_china.html";        
                case HtmlContentType.LiveAssistChecklist:
                    return "Content/Html/Information/remoteLiveAssistChecklist_en-gb.html";
                case HtmlContentType.LiveAssistChecklistStart:
                    return "Content/Html/Information/remoteLiveAssistChecklistStart_en-gb.html";
                // Content types with no mapping yield an empty path.
                default:
                    return "";
            }
        }
    }
}
