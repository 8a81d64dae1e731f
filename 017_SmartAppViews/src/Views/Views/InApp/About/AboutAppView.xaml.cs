/*
 * Shows the about screen by loading the view model's HTML into a web view and handing web links to
 * the view model instead of following them in place.
 */
using Xamarin.Forms;
using XamlCompilation = Xamarin.Forms.Xaml.XamlCompilationAttribute;
using XamlCompilationOptions = Xamarin.Forms.Xaml.XamlCompilationOptions;
using Xamarin.Forms.Internals;
using SmartApp.ViewModel.InApp.About;

namespace SmartApp.Views.Views.InApp.About
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class AboutAppView : ViewBase<AboutAppViewModel>
    {
        public AboutAppView ()
        {
            ViewModel = new AboutAppViewModel();
            InitializeComponent ();

            BindingContext = ViewModel;

            // BaseUrl lets relative links and resources in the HTML resolve.
            webView.Source = new HtmlWebViewSource
            {
                Html = ViewModel.HtmlContent,
                BaseUrl = ViewModel.BaseUrl,
            };

            webView.Navigating += HandleOpenUrlRequested;

            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }

        }

        /// <summary>
        /// The payload is ignored; this only runs the parameterless setup.
        /// </summary>
        public AboutAppView(string payload) : this()  { }

        private async void HandleOpenUrlRequested(object sender, WebNavigatingEventArgs e)
        {
            // "https" also matches; other schemes keep loading inside the web view.
            if (e.Url.StartsWith("http"))
            {
                e.Cancel = true;
                await ViewModel.OpenUrlAsync(e.Url);
            }
        }
    }
}
