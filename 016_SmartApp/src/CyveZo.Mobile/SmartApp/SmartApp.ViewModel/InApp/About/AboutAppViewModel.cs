/*
 * Supplies the About-the-app screen with its HTML body and base URL from the content handler,
 * opens links in the browser, and closes itself on back. Both content properties pick the OTC or
 * plain content type from the same feature flag, so the page and its base URL stay matched.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using SmartApp.Core;
using SmartApp.Core.Helpers;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.ContentHandler;
using Xamarin.Forms;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Tracking;

namespace SmartApp.ViewModel.InApp.About
{
    public class AboutAppViewModel : ViewModelBase
    {
        private readonly IHtmlContentHandler contentHandler;
        private ICommand navigationBackCommand;
        private readonly IFeatureConfiguration featureConfiguration;

        public AboutAppViewModel() : base()
        {
            ScreenName = ScreenNameType.AboutAppView;
            contentHandler = MvvmCross.Mvx.IoCProvider.Resolve<IHtmlContentHandler>();
            featureConfiguration = MvvmCross.Mvx.IoCProvider.Resolve<IFeatureConfiguration>();
        }

        public string HtmlContent
        {
            get
            {
                // Evaluated anew on each read, with ContentSetting.Mobile. The content type must
                // agree with the one BaseUrl picks so that relative references in the HTML resolve
                // against the right base.
                return contentHandler.HtmlContentFor(featureConfiguration.ShouldShowOtcSection ? HtmlContentType.AboutCyveZoSmartAppOtc : HtmlContentType.AboutCyveZoSmartApp, ContentSetting.Mobile);
            }
        }
        public string BaseUrl
        {
            get
            {
                return contentHandler.BaseUrlFor(featureConfiguration.ShouldShowOtcSection ? HtmlContentType.AboutCyveZoSmartAppOtc : HtmlContentType.AboutCyveZoSmartApp);
            }
        }

        /// <summary>
        /// Created on first read and cached in the backing field, so bindings always get the same
        /// command instance.
        /// </summary>
        public ICommand NavigationBackCommand => navigationBackCommand ??
                                                 (navigationBackCommand = new Command(async () =>
                                                 {
                                                     await Close();
                                                 }));

        public async Task OpenUrlAsync(string url)
        {
            await BrowserHelper.OpenUrlAsync(url);
        }
    }
}
