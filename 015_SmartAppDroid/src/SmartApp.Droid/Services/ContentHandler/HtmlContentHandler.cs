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
        private readonly AssetManager assetManager;

        public HtmlContentHandler(AssetManager assetManager)
        {
            this.assetManager = assetManager;
        }

        public override string BaseUrlFor(HtmlContentType type)
        {
            return new Uri(ANDROID_ASSETS_PREFIX + FilePathFor(type, default(ContentSetting))).ToString();
        }

        public override string Load(HtmlContentType type, ContentSetting deviceType)
        {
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
                case HtmlContentType.Troubleshooting:
                    return "Content/Html/Troubleshooting/" + deviceType.ToString().ToLowerInvariant() + ".html";
                case HtmlContentType.AboutWithOtc:
                    return "Content/Html/Information/about_en-gb.html";
                case HtmlContentType.AboutWithoutOtc:
                    return "Content/Html/Information/about_without_OTC_en-gb.html";
                case HtmlContentType.Privacy:
                    return "Content/Html/Information/privacy_en-gb.html";
                case HtmlContentType.TermsAgreement:
                    return "Content/Html/Information/termsagreement_en-gb.html";
                case HtmlContentType.WelcomeWithOtc:
                    return "Content/Html/Information/welcome_en-gb.html";
                case HtmlContentType.WelcomeWithoutOtc:
                    return "Content/Html/Information/welcome_without_OTC_en-gb.html";
                case HtmlContentType.Attribution:
                    return "Content/Html/Information/attribution_en-gb.html";
                case HtmlContentType.AttributionChina:
                    return "Content/Html/Information/attribution_china.html";        
                case HtmlContentType.RemoteLiveAssistChecklist:
                    return "Content/Html/Information/remoteLiveAssistChecklist_en-gb.html";
                case HtmlContentType.RemoteLiveAssistChecklistStart:
                    return "Content/Html/Information/remoteLiveAssistChecklistStart_en-gb.html";
                default:
                    return "";
            }
        }
    }
}
