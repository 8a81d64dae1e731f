/*
 * Welcome screen that hides the shell's navigation bar and flyout, hands web links from its
 * embedded web view to the view model, and shows jailbreak and security warnings soon after
 * appearing. OnAppearing clears the view model's IsInitialized flag and attaches the link handler.
 * After a short delay it queues the warning popups on the main thread and subscribes to view model
 * changes. After a further wait it sets IsInitialized. OnDisappearing detaches the link handler,
 * and alerts the view model asks for go through this page's DisplayAlert.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using SmartApp.ViewModel;
using SmartApp.ViewModel.Onboarding;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeView : ViewBase<WelcomeViewModel>
    {
        /// <summary>
        /// This wait starts only after the 100 ms popup delay, so IsInitialized becomes true about
        /// 1100 ms after OnAppearing begins.
        /// </summary>
        const int TIMEOUT_FOR_INIT_OF_WEBVIEW_IN_MS = 1000;

        #region Constructors
        public WelcomeView()
        {
            ViewModel = new WelcomeViewModel();
            InitializeComponent();
            BindingContext = ViewModel;
            // Lets the view model show alerts on this page without holding a reference to it.
            ViewModel.DisplayAlert = DoDisplayAlert;
            Shell.SetNavBarIsVisible(this, false);

            // clear old Information about a WebView-initialization
            ViewModel.IsInitialized = false;
        }

        public WelcomeView(string payload) : this()
        {

        }
        #endregion Constructors


        protected override async void OnAppearing ()
        {
            base.OnAppearing();

            // clear old Information about a WebView-initialization
            ViewModel.IsInitialized = false;
            Shell.SetFlyoutBehavior (this, FlyoutBehavior.Disabled);
            Shell.SetNavBarIsVisible (this, false);

            // Removing the handler before adding it keeps a single subscription when the page
            // appears more than once.
            webView.Navigating -= HandleOpenUrlRequested;
            webView.Navigating += HandleOpenUrlRequested;
            webView.SizeChanged += (sender, e) => {
            };
            webView.Navigated += (sender, e) => {
            };

            // Awaiting this covers only the delay and the queuing of the main-thread work; the
            // popups may appear after the await returns.
            await Task.Run( async () => 
            {
                // wait for 100ms because we want to be sure that the WelcomeView was hown before added PopUps -> otherwise the OldDesign has no good feedback
                await Task.Delay(100);

                Device.BeginInvokeOnMainThread ( () => {
                    if (this.ViewModel.IsDeviceJailbroken)
                    {
                        new WarningJailbrokenView().Show(0, Application.Current.MainPage.Height);
                    }

                    if (!this.ViewModel.IsDeviceProtected && this.ViewModel.ShowSecurityWarning)
                    {
                        new SecurityWarning {BindingContext = ViewModel}.Show(0, Application.Current.MainPage.Height);
                        // Resetting the flag keeps the warning from showing twice. Setting it to
                        // true later shows the warning again through ViewModel_PropertyChanged.
                        this.ViewModel.ShowSecurityWarning = false;
                    }

                    this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                }
                );
            });

            // wait TIMEOUT until WebView-initialization maybe finisched
           await Task.Delay(TIMEOUT_FOR_INIT_OF_WEBVIEW_IN_MS);

            // Set Information about a WebView-initialization
            ViewModel.IsInitialized = true;
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The warning is shown only when the flag is true. If the reset below raises another
            // change, that false value fails this check.
            if (e.PropertyName == "ShowSecurityWarning" && this.ViewModel.ShowSecurityWarning)
            {
                new SecurityWarning {BindingContext = ViewModel}.Show(0, Application.Current.MainPage.Height);
                this.ViewModel.ShowSecurityWarning = false;
            }
        }

        protected override void OnDisappearing ()
        {
            base.OnDisappearing ();

            webView.Navigating -= HandleOpenUrlRequested;
        }
        
        async void HandleOpenUrlRequested(object sender, WebNavigatingEventArgs e)
        {
            // Any URL starting with "http", https included, is cancelled in the web view and
            // opened by the view model. Other schemes load in place.
            if (e.Url.StartsWith("http"))
            {
                e.Cancel = true;
                await ViewModel.OpenUrlAsync(e.Url);
            }
        }

        private Task<bool> DoDisplayAlert(string title, string message, string accept, string cancel)
        {
            return SmartApp.ViewModel.InApp.RemoteLiveAssist.AlertHelper.DoDisplayAlert (DisplayAlert, title, message, accept, cancel);
        }
    }
}
