/*
 * Shows the terms agreement in a web view, cancelling taps on http and https links and passing
 * them to the view model to open, while other navigations load in place. The page builds and binds
 * its own view model and gives it an alert delegate. The navigation handler is attached on each
 * appearance and detached on disappearance.
 */
using System;
using SmartApp.ViewModel.Onboarding;
using SmartApp.ViewModel.InApp.RemoteLiveAssist;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAgreementView : ViewBase<TermsAgreementViewModel>
    {
        private const int TIMEOUT_FOR_INIT_OF_WEBVIEW_IN_MS = 1000;

        public TermsAgreementView()
        {
            ViewModel = new TermsAgreementViewModel();
            InitializeComponent();
            BindingContext = ViewModel;
            // The view model shows alerts through this delegate, which routes them to the page's
            // DisplayAlert through AlertHelper.
            ViewModel.DisplayAlert = DoDisplayAlert;
            Shell.SetNavBarIsVisible(this, false);
        }

        public TermsAgreementView(string payload) : this()
        {
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
            Shell.SetNavBarIsVisible(this, false);

            // Removing before adding keeps one subscription when the page appears more than once.
            webView.Navigating -= HandleOpenUrlRequested;
            webView.Navigating += HandleOpenUrlRequested;

            // Wait a short amount of time to ensure WebView has been initialized
            await System.Threading.Tasks.Task.Delay(TIMEOUT_FOR_INIT_OF_WEBVIEW_IN_MS);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            webView.Navigating -= HandleOpenUrlRequested;
        }

        private async void HandleOpenUrlRequested(object sender, WebNavigatingEventArgs e)
        {
            // The prefix matches both http and https, so an https link is cancelled here too;
            // other schemes load in the web view.
            if (e.Url.StartsWith("http"))
            {
                e.Cancel = true;
                await ViewModel.OpenUrlAsync(e.Url);
            }
        }

        private System.Threading.Tasks.Task<bool> DoDisplayAlert(string title, string message, string accept, string cancel)
        {
            return AlertHelper.DoDisplayAlert(DisplayAlert, title, message, accept, cancel);
        }
    }
}
