/*
 * Builds the About menu: a dictionary from localized page titles to the commands that open each
 * page, plus a back command. Most entries navigate to another view by route. The privacy policy
 * opens a localized link in the browser. The terms of use need internet access and open as a PDF
 * on Android or in the browser elsewhere. Commands are created lazily on first read and cached in
 * their backing fields, and SetPages reads each of them once when it fills the dictionary.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Input;
using SmartApp.Core;
using SmartApp.Core.Helpers;
using SmartApp.Core.Services;
using SmartApp.Core.Services.Tracking;
using Xamarin.Forms;

namespace SmartApp.ViewModel.InApp.About
{
    public class AboutViewModel : ViewModelBase
    {
        private ICommand showAboutAppViewModel;
        private ICommand showTermsOfUseView;
        private ICommand showAttributionViewModel;
        private ICommand showRegulatoryViewModel;
        private ICommand showAnalyticsViewModel;
        private ICommand showPrivacyPolicy;
        private ICommand navigationBackCommand;
        private readonly IExceptionTrackingService exceptionTrackingService;
        private readonly INetworkActivityService networkActivityService;


        public AboutViewModel()
        {
            // SetPages runs before the services below are resolved. This order works because the
            // command lambdas read networkActivityService only when they execute, not when they
            // are created; reading a service directly inside SetPages would find a null field.
            SetPages();
            networkActivityService = MvvmCross.Mvx.IoCProvider.Resolve<INetworkActivityService>();
            exceptionTrackingService = MvvmCross.Mvx.IoCProvider.Resolve<IExceptionTrackingService>();
        }

        public string HeaderText => TextSource.GetText("GUI.BurgerMenu.About");

        public ICommand ShowAnalyticsViewModel => showAnalyticsViewModel ??
                                                                     (showAnalyticsViewModel = new Command(async () =>
                                                                         {
                                                                             await NavigateTo(NavigationRoute.AnalyticsView);
                                                                         }
                                                                     ));

        public ICommand ShowTermsOfUseView => showTermsOfUseView ??
                                           (showTermsOfUseView = new Command(async () =>
                                               {
                                                   // Without internet access the generic connection
                                                   // error dialog is shown and no document is opened.
                                                   if (networkActivityService.InternetAccessAvailable)
                                                   {
                                                       // On Android the localized terms link is handed to a
                                                       // PDF reader together with the file name
                                                       // GlobalTermsOfUse.pdf; every other platform opens
                                                       // the same link in the browser.
                                                       if (Device.RuntimePlatform == Device.Android)
                                                       {
                                                           try
                                                           {
                                                               await PdfHelper.LaunchPdfReaderAsync(TextSource.GetText("Link.TermsOfUse"), "GlobalTermsOfUse.pdf");
                                                           }
                                                           catch (ValidationException e)
                                                           {
                                                               // A ValidationException from the PDF helper is shown
                                                               // to the user as the same generic connection error
                                                               // as the offline case; other exception types are not
                                                               // caught here.
                                                               await DisplayConnectionError();
                                                           }
                                                       }
                                                       else
                                                       {
                                                           await BrowserHelper.OpenUrlAsync(TextSource.GetText("Link.TermsOfUse"));

                                                       }
                                                   }
                                                   else
                                                   {
                                                       await DisplayConnectionError();
                                                   }
                                               }
                                           ));

        public ICommand ShowAboutAppViewModel => showAboutAppViewModel ??
                                               (showAboutAppViewModel = new Command(async () =>
                                               {
                                                   await NavigateTo(NavigationRoute.AboutAppView);
                                               }
                                               ));

        public ICommand ShowAttributionViewModel => showAttributionViewModel ??
                                                    (showAttributionViewModel = new Command(async () =>
                                                    {
                                                        await NavigateTo(NavigationRoute.AttributionView);
                                                    }
                                                    ));

        public ICommand ShowRegulatoryViewModel => showRegulatoryViewModel ??
                                                            (showRegulatoryViewModel = new Command(async () =>
                                                            {
                                                                await NavigateTo(NavigationRoute.RegulatoryView);
                                                            }
                                                            ));

        public ICommand ShowPrivacyPolicy => showPrivacyPolicy ??
                                                    (showPrivacyPolicy = new Command(async () =>
                                                        {
                                                            // Opens the localized privacy link in the browser
                                                            // directly, with no connectivity check and no
                                                            // platform branch.
                                                            await BrowserHelper.OpenUrlAsync(TextSource.GetText("Link.Privacy"));
                                                        }
                                                    ));

        public ICommand NavigationBackCommand => navigationBackCommand ??
                                         (navigationBackCommand = new Command(async () =>
                                         {
                                             // Closes this view model; the command is built once
                                             // and reused on later reads.
                                             await Close();
                                         }));


        /// <summary>
        /// Filled once in the constructor and only replaceable from inside the class.
        /// </summary>
        public Dictionary<string, ICommand> Pages { get; private set; }

        private void SetPages()
        {
            // The localized titles are the keys, so two pages whose titles translate to the same
            // text would make the initializer's Add throw an ArgumentException.
            Pages = new Dictionary<string, ICommand> {
                {TextSource.GetText("GUI.About.AboutAppTitle"), ShowAboutAppViewModel },
                {TextSource.GetText("GUI.About.TermsOfUseTitle"), ShowTermsOfUseView },
                {TextSource.GetText("GUI.About.AttributionsTitle"), ShowAttributionViewModel },
                {TextSource.GetText("GUI.About.PrivacyPolicyTitle"), ShowPrivacyPolicy },
                {TextSource.GetText("GUI.About.AnalyticsTitle"), ShowAnalyticsViewModel },
                {TextSource.GetText("GUI.About.RegulatoryTitle"), ShowRegulatoryViewModel }
            };
        }

        /// <summary>
        /// Shows the generic connection error alert with localized title, message and OK label; the
        /// fourth argument is passed as an empty string.
        /// </summary>
        private async Task DisplayConnectionError()
        {
            await DisplayAlert(TextSource.GetText("Notification.ConnectionError.Generic.Title"),
                TextSource.GetText("Notification.ConnectionError.Generic.Text"),
                TextSource.GetText("GUI.Generic.Ok"), string.Empty);
        }
    }
}
