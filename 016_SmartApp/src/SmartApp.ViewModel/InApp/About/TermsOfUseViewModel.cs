/*
 * Shows the terms-of-use HTML taken from the content handler, together with that content's base
 * URL, and offers a back command that closes the page. OpenUrlAsync hands any URL straight to
 * BrowserHelper.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.ContentHandler;
using SmartApp.Core.Services.Tracking;
using MvvmCross;
using Xamarin.Forms;

namespace SmartApp.ViewModel.InApp.About
{
    /// <summary>
    /// Display the terms of use on a separate page.
    /// </summary>
    public class TermsOfUseViewModel : ViewModelBase
    {
        private readonly IHtmlContentHandler contentHandler;
        private ICommand navigationBackCommand;

        public TermsOfUseViewModel()
        {
            ScreenName = ScreenNameType.AboutTermsOfUseView;
            contentHandler = Mvx.IoCProvider.Resolve<IHtmlContentHandler>();
        }

        public ICommand NavigationBackCommand => navigationBackCommand ??= new Command(async () =>
        {
            await CloseRequested();
        });

        /// <summary>
        /// Asks the handler again on every read, passing ContentSetting.Auto for the terms-of-use
        /// content.
        /// </summary>
        public string HtmlContent => contentHandler.HtmlContentFor(HtmlContentType.TermsOfUse, ContentSetting.Auto);

        public string BaseUrl => contentHandler.BaseUrlFor(HtmlContentType.TermsOfUse);

        /// <summary>
        /// Only awaits BrowserHelper and adds no checks or error handling.
        /// </summary>
        public async Task OpenUrlAsync(string url)
        {
            await BrowserHelper.OpenUrlAsync(url);
        }
    }
}
