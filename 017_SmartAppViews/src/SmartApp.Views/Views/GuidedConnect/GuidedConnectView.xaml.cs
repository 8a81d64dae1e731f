/*
 * Runs a guided connection page that shows one child screen at a time, chosen by the
 * GuidedConnectStatusMessage values published over the MvvmCross messenger. The constructor
 * creates its own view model, subscribes to those messages on the main thread, and gives the view
 * model a way to show alerts through this page. InjectStatusView empties the status container and
 * adds the screen for each status. It reuses the pairing and trusted-bond screens across messages
 * until the flow finishes. OnAppearing renews the subscription and keeps the display awake, and
 * OnDisappearing releases them according to a view-model flag.
 */
namespace SmartApp.Views.Views.GuidedConnect {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Threading.Tasks;
    using SmartApp.ViewModel;
    using MvvmCross;
    using MvvmCross.Plugin.Messenger;
    using SmartApp.ViewModel.Enumerations;
    using SmartApp.ViewModel.Messages;
    using SmartApp.Views.Views.GuidedConnect.Bluetooth;
    using SmartApp.Views.Views.GuidedConnect.SPPair;
    using SmartApp.Views.Views.GuidedConnect.SPDetect;
    using SmartApp.Views.Views.GuidedConnect.TrustedBond;
    using SmartApp.Views.Views.GuidedConnect.CompletionState;
    using SmartApp.ViewModel.InApp.RemoteLiveAssist;
    using Xamarin.Essentials;
    using Serilog;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuidedConnectView : SmartApp.Views.Views.ViewBase<GuidedConnectViewModel> {
        
        /// <summary>
        /// Resolved from the IoC container once in the constructor and used for every subscribe and
        /// unsubscribe.
        /// </summary>
        private readonly IMvxMessenger messenger;
        
        /// <summary>
        /// Replaced on every OnAppearing, so it always refers to the latest subscription made by
        /// this page.
        /// </summary>
        private MvxSubscriptionToken guidedConnectStatusToken;
        
        /// <summary>
        /// Cached so repeated SPPair messages re-add the same instance; dropped on
        /// ConnectFlowFinished.
        /// </summary>
        private SPPairScreen spPairScreen;
        
        /// <summary>
        /// Shared by the TrustedConnection and PairingRequest statuses, so both show the same
        /// instance.
        /// </summary>
        private TrustedBondScreen trustedBondScreen;

        public GuidedConnectView() {
            this.ViewModel = new GuidedConnectViewModel();
            this.InitializeComponent();
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            guidedConnectStatusToken = messenger.SubscribeOnMainThread<GuidedConnectStatusMessage>(InjectStatusView);
            this.BindingContext = ViewModel;
            Shell.SetNavBarIsVisible(this, false);
            // Lets view-model code raise a page alert and await the user's accept or cancel
            // answer.
            ViewModel.DisplayAlert = DoDisplayAlert;
        }


        /// <summary>
        /// Passes the page's own DisplayAlert to AlertHelper along with the caller's texts.
        /// </summary>
        private Task<bool> DoDisplayAlert(string title, string message, string accept, string cancel) {
            return AlertHelper.DoDisplayAlert(DisplayAlert, title, message, accept, cancel);
        }

        private void InjectStatusView(GuidedConnectStatusMessage message) {
            // Clearing first keeps the container to at most one child. For ConnectFlowFinished and
            // unlisted statuses it stays empty.
            GuidedConnectStatus.Children.Clear();
            Log.Logger.Information($"GuidedConnectStatusMessage Received: {message.GuidedConnectStatus}");

            switch (message.GuidedConnectStatus) {
                case GuidedConnectStatusType.Reset:
                    // Each screen is added at column 0, row 0 of the container.
                    GuidedConnectStatus.Children.Add(new BluetoothScreen { BindingContext = this.ViewModel }, 0, 0);
                    break;
                case GuidedConnectStatusType.SPRestart:
                    GuidedConnectStatus.Children.Add(new SPConnectionProgress(), 0, 0);
                    break;
                case GuidedConnectStatusType.SPPair:
                    if (spPairScreen == null) {
                        spPairScreen = new SPPairScreen();
                    }
                    GuidedConnectStatus.Children.Add(spPairScreen, 0, 0);
                    break;
                // SPPairConnecting and SPCBAccessRestricted both show a new SPPairFailScreen bound
                // to the view model.
                case GuidedConnectStatusType.SPPairConnecting:
                    GuidedConnectStatus.Children.Add(new SPPairFailScreen { BindingContext = this.ViewModel }, 0, 0);
                    break;
                case GuidedConnectStatusType.SPCBAccessRestricted:
                    GuidedConnectStatus.Children.Add(new SPPairFailScreen { BindingContext = this.ViewModel }, 0, 0);
                    break;
                case GuidedConnectStatusType.SPRestarted:
                    GuidedConnectStatus.Children.Add(new SPRestartScreen { BindingContext = this.ViewModel }, 0, 0);
                    break;
                case GuidedConnectStatusType.TrustedConnection:
                    if (trustedBondScreen == null) {
                        trustedBondScreen = new TrustedBondScreen();
                    }
                    GuidedConnectStatus.Children.Add(trustedBondScreen, 0, 0);
                    break;
                case GuidedConnectStatusType.PairingRequest:
                    if (trustedBondScreen == null) {
                        trustedBondScreen = new TrustedBondScreen();
                    }
                    // Runs on every PairingRequest, including when an existing instance is reused,
                    // and before the screen is re-added.
                    trustedBondScreen.InitiateTrustedBond();
                    GuidedConnectStatus.Children.Add(trustedBondScreen, 0, 0);
                    break;
                case GuidedConnectStatusType.TrustedBondingFailed:
                    GuidedConnectStatus.Children.Add(new TrustedBondFailedScreen { BindingContext = this.ViewModel }, 0, 0);
                    break;
                case GuidedConnectStatusType.SPProgramming:
                    GuidedConnectStatus.Children.Add(new SPDetectScreen { BindingContext = this.ViewModel }, 0, 0);
                    break;
                case GuidedConnectStatusType.SPDetectAndConnectTimeout:
                    // Loading indicators are hidden before the timeout error screen is shown.
                    this.ViewModel.HideLoadingStatusForAllStates();
                    GuidedConnectStatus.Children.Add(new SPDetectErrorScreen { BindingContext = this.ViewModel }, 0, 0);
                    break;
                case GuidedConnectStatusType.AppSynchronisedFail:
                    GuidedConnectStatus.Children.Add(new AppSynchronisedFail { BindingContext = this.ViewModel }, 0, 0);
                    break;
                case GuidedConnectStatusType.AppSynchronised:
                    GuidedConnectStatus.Children.Add(new AppSynchronisedScreen { BindingContext = this.ViewModel }, 0, 0);
                    break;
                case GuidedConnectStatusType.ConnectFlowFinished:
                    // OnDisappear runs before the references are cleared. The next SPPair or
                    // TrustedConnection message then builds fresh instances.
                    trustedBondScreen?.OnDisappear();
                    spPairScreen?.OnDisappear();
                    trustedBondScreen = null;
                    spPairScreen = null;
                    break;
                // An unlisted status exits with the container already cleared.
                default:
                    return;
            }
        }
  
        #region Overrides
        protected override async void OnAppearing() {
            base.OnAppearing();
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
            DeviceDisplay.KeepScreenOn = true;
            Log.Logger.Verbose($"{nameof(GuidedConnectView)} Set value for {nameof(DeviceDisplay.KeepScreenOn)}: {DeviceDisplay.KeepScreenOn}");
            // Unsubscribing before resubscribing leaves one active subscription from this page,
            // whether or not OnDisappearing removed the previous one.
            messenger.Unsubscribe<GuidedConnectStatusMessage>(guidedConnectStatusToken);
            guidedConnectStatusToken = messenger.SubscribeOnMainThread<GuidedConnectStatusMessage>(InjectStatusView);

            // Initialization runs only when the view model is neither initialized nor in demo
            // mode. It runs after the subscription, so statuses published during initialization
            // reach InjectStatusView.
            if (!ViewModel.IsInitialized && !ViewModel.IsDemoMode) {
                await ViewModel.InitViewModel();
            }
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();

            // When the flag is false, the cached screens and the subscription are kept, so status
            // messages keep updating the container while the page is hidden.
            if (ViewModel.IsOkToClearOnViewDisappear) {
                spPairScreen?.OnDisappear();
                trustedBondScreen?.OnDisappear();
                messenger.Unsubscribe<GuidedConnectStatusMessage>(guidedConnectStatusToken);
            }

            // The keep-awake setting is turned off on every disappearance, whatever the flag says.
            DeviceDisplay.KeepScreenOn = false;
            Log.Logger.Verbose($"{nameof(GuidedConnectView)} Set value for {nameof(DeviceDisplay.KeepScreenOn)}: {DeviceDisplay.KeepScreenOn}");
        }
        #endregion
    }
}
