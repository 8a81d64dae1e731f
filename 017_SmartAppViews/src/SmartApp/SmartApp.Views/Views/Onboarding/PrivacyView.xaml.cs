/*
 * Shows privacy HTML from the view model in a web view and records whether the user chooses to
 * send diagnostics. The constructor creates and binds the view model, loads the web view, and
 * gives the view model an alert callback. Two state-change handlers each set ButtonEnabled and set
 * SendAnalyticsIsChecked to true or false.
 */
using SmartApp.ViewModel.InApp.RemoteLiveAssist;
using SmartApp.ViewModel.Onboarding;

using Syncfusion.XForms.Buttons;

using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyView : ViewBase<PrivacyViewModel>
    {
        public PrivacyView()
        {
            // Assigned before the web view source is built, which reads HtmlContent and BaseUrl
            // from it.
            ViewModel = new PrivacyViewModel();
            InitializeComponent();
            BindingContext = ViewModel;

            webView.Source = new HtmlWebViewSource
            {
                Html = ViewModel.HtmlContent,
                BaseUrl = ViewModel.BaseUrl
            };
            // The navigation bar is hidden only on Android.
            if (Device.RuntimePlatform == "Android")
{
                Shell.SetNavBarIsVisible(this, false);
            }
            // The view model shows alerts through this page's DisplayAlert, routed via
            // AlertHelper.
            ViewModel.DisplayAlert = DoDisplayAlert;
        }

        private Task<bool> DoDisplayAlert(string title, string message, string accept, string cancel)
        {
            return AlertHelper.DoDisplayAlert(DisplayAlert, title, message, accept, cancel);
        }

        /// <summary>
        /// The payload is ignored, so this behaves like the parameterless constructor.
        /// </summary>
        public PrivacyView(string payload) : this()
        {
        }

        #region "event handlers"
        private void SendDiagnostics_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Null or false states change nothing, so unchecking an option leaves ButtonEnabled
            // and the last choice as they were.
            if (e.IsChecked != null)
            {
                if (e.IsChecked.Value == true)
                {
                    ViewModel.ButtonEnabled = true;
                    ViewModel.SendAnalyticsIsChecked = true;
                }
            }
        }

        private void DontSendDiagnostics_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked != null)
            {
                if (e.IsChecked.Value == true)
                {
                    ViewModel.ButtonEnabled = true;
                    ViewModel.SendAnalyticsIsChecked = false;
                }
            }
        }

        #endregion
    }
}
