/*
 * View model for the terms-of-acceptance screen. It serves localized HTML and its base URL from
 * the HTML content handler. Agreeing navigates to the welcome screen, while disagreeing only shows
 * a localized alert. Dependencies are resolved from the MvvmCross IoC container in the
 * constructor, and URLs are opened through BrowserHelper.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.ContentHandler;
using Xamarin.Forms;
using SmartApp.ViewModel.InApp.RemoteLiveAssist;
using SmartApp.Core.Rx;
using MvvmCross.Logging;
using Serilog;
using SmartApp.Core;
using SmartApp.Core.Services.Tracking;
using Xamarin.Essentials;

namespace SmartApp.ViewModel.Onboarding
{
    public class TermsAgreementViewModel : ViewModelBase
    {
        private readonly IHtmlContentHandler contentHandler;
        private readonly IMvxMessenger messenger;
        private readonly IMvxLog logger;
        private readonly IFeatureConfiguration featureConfiguration;
        private Command addFakeSoundProcessorCommand;
        private ICommand goToNextViewCommand;
        private readonly IEnvironmentConfigurationService environmentConfigurationService;

        /// <summary>
        /// Sets ScreenName to this view's type and resolves the services from the IoC container.
        /// </summary>
        public TermsAgreementViewModel()
        {
            ScreenName = ScreenNameType.TermsAgreementView;
            contentHandler = Mvx.IoCProvider.Resolve<IHtmlContentHandler>();
            environmentConfigurationService = Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>();
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            featureConfiguration = Mvx.IoCProvider.Resolve<IFeatureConfiguration>();
        }

        public bool NavigationVisibility { get; set; }

        /// <summary>
        /// Always true: agreeing is never gated on scrolling here, unlike on the welcome screen.
        /// </summary>
        public bool CanNavigateToNextPage
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Created once and cached in the field, so bindings keep the same command instance; it
        /// logs and then navigates to the welcome view.
        /// </summary>
        public ICommand GoToNextViewCommand => goToNextViewCommand ?? (goToNextViewCommand = new Command(async () =>
        {
            Log.Information("TermsAgreementViewModel.GoToNextViewCommand");
            await NavigateTo(NavigationRoute.WelcomeView);
        }));

        /// <summary>
        /// A new Command is built on each read; it shows the localized dialog and does not
        /// navigate, so the user stays on this screen.
        /// </summary>
        public ICommand DisagreeCommand => new Command(async () =>
        {
            await AlertHelper.DoDisplayAlert(DisplayAlert, TextSource.GetText("TermsOfAcceptance.Dialog.Title"), TextSource.GetText("TermsOfAcceptance.Dialog.Body"), TextSource.GetText("TermsOfAcceptance.Dialog.Button"), null);
        });

        /// <summary>
        /// Fetched from the content handler on every read, using default content settings.
        /// </summary>
        public string HtmlContent
        {
            get
            {
                return contentHandler.HtmlContentFor(HtmlContentType.TermsOfAcceptance, ContentSetting.Default);
            }
        }
        /// <summary>
        /// Paired with HtmlContent so the web view resolves relative resources against the same
        /// content type.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                return contentHandler.BaseUrlFor(HtmlContentType.TermsOfAcceptance);
            }
        }

        public string TitleText => TextSource.GetText("TermsOfAcceptance.Title");
        public string AgreeButtonText => TextSource.GetText("GUI.Generic.Agree");
        public string DisagreeButtonText => TextSource.GetText("GUI.Generic.Disagree");

        /// <summary>
        /// Delegates opening the given URL to BrowserHelper and completes when that call completes.
        /// </summary>
        public async Task OpenUrlAsync(string url)
        {
            await BrowserHelper.OpenUrlAsync(url);
        }
    }
}
