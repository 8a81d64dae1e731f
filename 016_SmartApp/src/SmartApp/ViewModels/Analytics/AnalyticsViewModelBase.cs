/*
 * Backs a privacy and analytics consent screen. It serves the privacy HTML and base URL from the
 * content handler, localized labels, and a checkbox state. Assigning UserHasSelectedSendAnalytics
 * stores the choice in the settings service and then switches App Center analytics, exception
 * tracking and Google Analytics tracking on or off according to AnalyticsHelper. IsFirstTimeUse
 * decides whether the header or the submit button is shown.
 */
using SmartApp.Core.Services.ContentHandler;
using SmartApp.Core.Services.Settings;
using MvvmCross;
using System.Windows.Input;
using Xamarin.Forms;
using SmartApp.Analytics.Helpers;
using SmartApp.Analytics.Interfaces;
using SmartApp.Core.Services.Tracking;

namespace SmartApp.ViewModel
{
    public class AnalyticsViewModelBase : ViewModelBase
    {
        private readonly IHtmlContentHandler contentHandler;
        protected ISettingsService settingsService;
        private bool isFirstTimeUse;
        /// <summary>
        /// Backing field for SendAnalyticsIsChecked. The UserHasSelectedSendAnalytics setter also
        /// writes it, but without raising a change notification for the checkbox.
        /// </summary>
        private bool sendAnalytics = false;
        private ICommand privacyLinkCommand;

        public AnalyticsViewModelBase()
        {
            // Both services are resolved once, when the view model is constructed, so they must
            // already be registered with the MvvmCross IoC container.
            contentHandler = Mvx.IoCProvider.Resolve<IHtmlContentHandler>();
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
        }

        public string HtmlContent
        {
            get => contentHandler.HtmlContentFor(HtmlContentType.Privacy);
        }

        public string BaseUrl
        {
            get => contentHandler.BaseUrlFor(HtmlContentType.Privacy);
        }

        public string PrivacyLinkText => TextSource.GetText("GUI.Privacy.LinkText");
        public string AgreeSendDiagnosticsAndUsageText => TextSource.GetText("GUI.Analytics.Send");
        public string DisagreeSendDiagnosticsAndUsageText => TextSource.GetText("GUI.Analytics.DoNotSend");
        public string DiagnosticsAndUsageSubmitText => TextSource.GetText("GUI.Analytics.Submit");
        public string PrivacyTitleText => TextSource.GetText("Analytics.Title");

        public bool SendAnalyticsIsChecked
        {
            get { return this.sendAnalytics; }
            set
            {
                sendAnalytics = value;
                RaisePropertyChanged(() => SendAnalyticsIsChecked);
            }
        }

        public bool UserHasSelectedSendAnalytics
        {
            // Reads the persisted setting rather than the sendAnalytics field, so it reports the
            // stored choice, not the current checkbox state.
            get { return settingsService.UserHasSelectedSendAnalytics; }
            set
            {
                sendAnalytics = value;

                // save info for later use
                settingsService.UserHasSelectedSendAnalytics = value;

                //Enable or disable analytics and exception tracking
                SetUpAnalyticsAndTracking();
            }
        }

        /// <summary>
        /// Resolves the three tracking services on every call. App Center analytics and exception
        /// tracking share one decision, while Google Analytics gets a separate one that is stored
        /// inverted as DisableTracking.
        /// </summary>
        private static void SetUpAnalyticsAndTracking()
        {
            ITrackingService tracker = Mvx.IoCProvider.Resolve<ITrackingService>();
            IAppCenterAnalyticsService appCenterAnalyticsService = Mvx.IoCProvider.Resolve<IAppCenterAnalyticsService>();
            IExceptionTrackingService exceptionTrackingService = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();

            //Enable or disable for Microsoft AppCenter
            var enabled = AnalyticsHelper.ShouldAppCenterAnalyticsAndExceptionTrackingBeEnabled();
            appCenterAnalyticsService.Enabled(enabled);
            exceptionTrackingService.Enabled = enabled;

            //Enable or disable for Google Analytics
            tracker.DisableTracking = !AnalyticsHelper.ShouldGoogleAnalyticsIsEnabledEnabled();
        }

        public bool IsFirstTimeUse
        {
            get { return isFirstTimeUse; }
            // Only this class can set the value. The setter raises a change notification so that
            // bindings can update.
            private set
            {
                isFirstTimeUse = value;
                RaisePropertyChanged(() => IsFirstTimeUse);
            }
        }

        /// <summary>
        /// The header and the submit button are mutually exclusive. On first-time use the submit
        /// button is shown and the header is hidden.
        /// </summary>
        public bool IsHeaderVisible => !IsFirstTimeUse;
        public bool IsSubmitButtonVisible => IsFirstTimeUse;

        /// <summary>
        /// The command is created lazily on first access and then reused. It opens the localized
        /// privacy link through BrowserHelper.
        /// </summary>
        public ICommand PrivacyLinkCommand => privacyLinkCommand
            ?? (privacyLinkCommand = new Command(async () => { await BrowserHelper.OpenUrlAsync(TextSource.GetText("Link.Privacy")); }));
    }
}
