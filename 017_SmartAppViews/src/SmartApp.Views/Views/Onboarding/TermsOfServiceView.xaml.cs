/*
 * Shows terms-of-service HTML from a new view model in a web view and hides the Shell navigation
 * bar on Android; the payload constructor ignores its argument.
 */
using SmartApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsOfServiceView : ViewBase<TermsOfServiceViewModel>
    {
        int headerTitleFontSize_iOS;
        public TermsOfServiceView(string payload) : this()
        {
        }
        public TermsOfServiceView()
        {
            // Created first because the web view source below reads its HtmlContent and BaseUrl.
            ViewModel = new TermsOfServiceViewModel();
            InitializeComponent();

            // BaseUrl lets relative links and resources in the HTML resolve.
            webView.Source = new HtmlWebViewSource
            {
                Html = ViewModel.HtmlContent,
                BaseUrl = ViewModel.BaseUrl
            };
            if (Device.RuntimePlatform == "Android")
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }
        public int HeaderTitleFontSize_iOS
        {
            get => headerTitleFontSize_iOS;
            private set
            {
                headerTitleFontSize_iOS = value;
                // Raises the notification under the public property's name so bindings to it
                // refresh.
                OnPropertyChanged("HeaderTitleFontSize_iOS");
            }
        }

    }
}
