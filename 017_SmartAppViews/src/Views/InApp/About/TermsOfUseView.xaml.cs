/*
 * Shows terms-of-use HTML from the view model in a web view, cancelling any navigation to an
 * address starting with "http" and handing that address to the view model to open instead.
 */
using System;
using SmartApp.ViewModel.InApp.About;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SmartApp.Views.Views.InApp.About
{
    public partial class TermsOfUseView : ViewBase<TermsOfUseViewModel>
    {
        public TermsOfUseView()
        {
            ViewModel = new TermsOfUseViewModel();
            InitializeComponent();
            BindingContext = ViewModel;

            webView.Source = new HtmlWebViewSource
            {
                Html = ViewModel.HtmlContent,
                BaseUrl = ViewModel.BaseUrl
            };
            webView.Navigating += HandleOpenUrlRequested;

            if (Device.RuntimePlatform == "Android")
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        /// <summary>
        /// The payload argument is ignored, so this builds the same view as the parameterless
        /// constructor.
        /// </summary>
        public TermsOfUseView(String payload) : this() { }


        private async void HandleOpenUrlRequested(object sender, WebNavigatingEventArgs e)
        {
            // URLs that don't start with "http" are not cancelled, so the web view handles them
            // itself.
            if (e.Url.StartsWith("http"))
            {
                e.Cancel = true;
                await this.ViewModel.OpenUrlAsync(e.Url);
            }
        }
    }
}
