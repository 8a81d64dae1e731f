/*
 * Shows the view model's HTML in a web view, with relative links resolved against its base URL,
 * and hides the shell navigation bar on Android.
 */
using Xamarin.Forms;

using SmartApp.ViewModel.InApp.About;

using System;

namespace SmartApp.Views.Views.InApp.About
{
    public partial class AttributionView : ViewBase<AttributionViewModel>
    {
        public AttributionView() : base()
        {            
            ViewModel = new();
            InitializeComponent();
            BindingContext = ViewModel;
            // Must follow InitializeComponent, which creates webView.
            webView.Source = new HtmlWebViewSource { Html = ViewModel.HtmlContent, BaseUrl = ViewModel.BaseUrl };
            if (Device.RuntimePlatform == "Android")
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        /// <summary>
        /// The payload is not used; setup comes entirely from the parameterless constructor.
        /// </summary>
        public AttributionView(String payload) : this()
        {
        }
    }
}
