/*
 * Code-behind that shows the view model's HTML in a web view and maps two toggle buttons onto one
 * view-model flag, UserHasSelectedSendAnalytics. Checking either button sets the flag its own way,
 * and unchecking does nothing.
 */
using SmartApp.ViewModel;
using SmartApp.ViewModel.InApp.About;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyticsView : ViewBase<AnalyticsViewModel>
    {
        public AnalyticsView()
        {
            // The view model is created first because the web view source below reads its
            // HtmlContent and BaseUrl.
            ViewModel = new AnalyticsViewModel();
            InitializeComponent();
            BindingContext = ViewModel;

            webView.Source = new HtmlWebViewSource { Html = ViewModel.HtmlContent, BaseUrl = ViewModel.BaseUrl };

            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        /// <summary>
        /// The payload argument is ignored; this overload only runs the parameterless constructor.
        /// </summary>
        public AnalyticsView(string payload) : this()
        {

        }

        private void SendDiagnostics_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            // IsChecked can be null, which this pattern skips; a definite false is ignored as
            // well, so only a check changes the flag.
            if (e.IsChecked is bool isChecked)
            {
                if (isChecked && !this.ViewModel.UserHasSelectedSendAnalytics)
                {
                    this.ViewModel.UserHasSelectedSendAnalytics = true;
                }
            }
        }

        private void DontSendDiagnostics_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if (e.IsChecked is bool isChecked)
            {
                if (isChecked && this.ViewModel.UserHasSelectedSendAnalytics)
                {
                    this.ViewModel.UserHasSelectedSendAnalytics = false;
                }
            }
        }
    }
}
