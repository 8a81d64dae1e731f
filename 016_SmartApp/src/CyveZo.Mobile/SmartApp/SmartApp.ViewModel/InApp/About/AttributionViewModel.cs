/*
 * Supplies the HTML and base URL for the license attribution screen, choosing the regional or
 * default content type from a settings flag. Both properties branch on the same flag, so the HTML
 * and its base URL come from the same content type.
 */
using System.Windows.Input;
using SmartApp.Core;
using SmartApp.Core.Services.ContentHandler;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using Xamarin.Forms;
using SmartApp.Core.Services.Connection;

namespace SmartApp.ViewModel.InApp.About
{
    public class AttributionViewModel : ViewModelBase
    {

        private readonly IHtmlContentHandler contentHandler;
        private readonly ISettingsService settingsService;
        private ICommand navigationBackCommand;

        public AttributionViewModel() : base()
        {
            ScreenName = ScreenNameType.AttributionView;
            // Both services are resolved once here, so they must be registered in the IoC
            // container before this view model is constructed.
            contentHandler = MvvmCross.Mvx.IoCProvider.Resolve<IHtmlContentHandler>();
            settingsService = MvvmCross.Mvx.IoCProvider.Resolve<ISettingsService>();
        }

        public string HtmlContent
        {
            get
            {
                // The flag is read on every get rather than cached, so a change to the setting
                // affects the next read.
                if (!settingsService.IsReleaseVersionToChina)
                {
                    return contentHandler.HtmlContentFor(HtmlContentType.LicenseAttributions, ContentSetting.Mobile);
                }
                else
                {
                    return contentHandler.HtmlContentFor(HtmlContentType.LicenseAttributionsChina, ContentSetting.Mobile);
                }
            }
        }
        /// <summary>
        /// Branches on the same flag as HtmlContent, so the base URL matches the content type that
        /// HtmlContent returned.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                if (!settingsService.IsReleaseVersionToChina)
                {
                    return contentHandler.BaseUrlFor(HtmlContentType.LicenseAttributions);
                }
                else
                {
                    return contentHandler.BaseUrlFor(HtmlContentType.LicenseAttributionsChina);
                }
            }
        }
    }
}
