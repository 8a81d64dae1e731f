/*
 * Backs the onboarding privacy screen: it records that the user reviewed the screen and their
 * analytics choice, then moves on to guided connection. The continue command can run only while
 * ButtonEnabled is true, and on platforms other than Android it first shows the Bluetooth
 * permission rationale before navigating.
 */
using System.Windows.Input;
using Serilog;
using SmartApp.Core;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.ContentHandler;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using SmartApp.ViewModel.InApp.RemoteLiveAssist;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartApp.ViewModel.Onboarding
{
    public class PrivacyViewModel : AnalyticsViewModelBase
    {
        private ICommand goToNextViewCommand;
        private ICommand backButton;
        private bool buttonEnabled;

        public PrivacyViewModel()
        {
            // Sets the name that TrackView reports for this screen.
            ScreenName = ScreenNameType.PrivacyView;
        }

        public bool ButtonEnabled
        {
            get => buttonEnabled;
            set
            {
                buttonEnabled = value;
                // Makes the continue command re-check CanExecute; the cast and null check skip
                // this when the command has not been created yet.
                RaisePropertyChanged(() => ButtonEnabled);
                (goToNextViewCommand as Command)?.ChangeCanExecute();
            }
        }

        public ICommand GoToNextViewCommand => goToNextViewCommand ?? (goToNextViewCommand = new Command(async () =>
        {
            settingsService.UserReviewedPrivacyScreen = true;
            UserHasSelectedSendAnalytics = SendAnalyticsIsChecked;
            // Android skips the prompt; elsewhere the result of OnShowPermission decides, and the
            // base version returns true once the alert completes.
            var permissionGranted = Xamarin.Forms.Device.RuntimePlatform == Device.Android;
            if (!permissionGranted)
            {
                permissionGranted = await OnShowPermission(PermissionType.BluetoothLE);
            }
            if (permissionGranted)
            {
                await NavigateTo(NavigationRoute.GuidedConnectView);
            }
        }, () => ButtonEnabled));

        /// <summary>
        /// Declares its own property under the base name, so bindings against this type get this
        /// command, which also awaits Close.
        /// </summary>
        public ICommand NavigationBackCommand => backButton ??
                                                 (backButton = new Command(async () =>
                                                 {
                                                     await Close();

                                                 }));
    }
}
