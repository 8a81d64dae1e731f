/*
 * View model for the welcome screen, which gates the next step on scrolling and on persisted
 * acknowledgements before routing the user onward. Its flags live partly in fields and partly in
 * ISettingsService, so CanNavigateToNextPage, ShowSecurityWarning and IsInitialized read through
 * to persisted values and raise change notifications for bindings. The next-page command checks
 * device protection, then the privacy screen state and Bluetooth permission, before opening guided
 * connect. The demo command switches to demo mode, connects and opens home. A debug command works
 * only when the internal test menu is enabled and seeds placeholder processor settings.
 */
using System.ComponentModel;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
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
    public class WelcomeViewModel : ViewModelBase
    {
        private readonly IHtmlContentHandler contentHandler;
        private readonly IConnectionService connectionService;
        private readonly IMvxMessenger messenger;
        private readonly IMvxLog logger;
        private Command addFakeSoundProcessorCommand;
        private ICommand startDemoCommand;
        private ICommand goToNextViewCommand;
        private bool isScrollViewBottomReached;
        private bool canNavigateToNextPage;
        private bool isInitialized;
        private readonly IFeatureConfiguration featureConfiguration;
        private readonly ISettingsService settingsService;
        private bool userViewedSecurityWarning;
        private readonly IEnvironmentConfigurationService environmentConfigurationService;

        public WelcomeViewModel()
        {
            ScreenName = ScreenNameType.WelcomeView;
            contentHandler = Mvx.IoCProvider.Resolve<IHtmlContentHandler>();
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            environmentConfigurationService = Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>();
            connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            featureConfiguration = Mvx.IoCProvider.Resolve<IFeatureConfiguration>();

            // Without the OTC section the page is navigable at once; with it, the user must reach
            // the scroll bottom after initialization, or must already have acknowledged the OTC
            // text.
            canNavigateToNextPage = !featureConfiguration.ShouldShowOtcSection;

            // Goes through the setter, which persists UserViewedSecurityWarning = true when it
            // differs, so the warning starts hidden each time this view model is created.
            ShowSecurityWarning = false;
        }

        public bool NavigationVisibility { get; set; }

        public bool IsScrollViewBottomReached
        {
            get => isScrollViewBottomReached;
            set
            {
                isScrollViewBottomReached = value;
                // Reaching the bottom enables navigation; scrolling back up, which sets false,
                // never revokes it.
                if (value)
                {
                    CanNavigateToNextPage = true;
                }

                RaisePropertyChanged(() => IsScrollViewBottomReached);
            }
        }

        public bool IsInitialized
        {
            get => isInitialized;
            set
            {
                isInitialized = value;
                RaisePropertyChanged(() => IsInitialized);
                // CanNavigateToNextPage depends on IsInitialized, so bindings must re-read it here
                // as well.
                RaisePropertyChanged(() => CanNavigateToNextPage);
            }
        }

        public bool IsDeviceJailbroken => settingsService.IsDeviceJailbroken;
        public bool IsDeviceProtected => settingsService.IsDeviceProtected;

        public bool ShowSecurityWarning
        {
            get
            {
                // Inverse of the persisted flag, so setting true stores UserViewedSecurityWarning
                // = false; the setter skips both the write and the notification when nothing
                // changes.
                return !settingsService.UserViewedSecurityWarning;
            }
            set
            {
                if (settingsService.UserViewedSecurityWarning != !value)
                {
                    settingsService.UserViewedSecurityWarning = !value;
                    RaisePropertyChanged(() => ShowSecurityWarning);
                }
            }
        }

        public bool CanNavigateToNextPage
        {
            // True when the local flag is set after initialization, or when the persisted OTC
            // acknowledgement is set, which bypasses initialization.
            get => (canNavigateToNextPage && IsInitialized) || settingsService.UserAcknowledgedOtcWarningText;
            set
            {
                // Before initialization the assigned value is discarded; the notification still
                // makes bindings re-read the getter.
                if (IsInitialized == false)
                {
                    RaisePropertyChanged(() => CanNavigateToNextPage);
                    return;
                }

                canNavigateToNextPage = value;
                // The acknowledgement is persisted as true whatever value is assigned, so after
                // any assignment once initialized the getter returns true, even for false.
                settingsService.UserAcknowledgedOtcWarningText = true;

                //keep it here even if it doesn't need to
                //triggers the commands status to update only if appropriate
                RaisePropertyChanged(() => CanNavigateToNextPage);
            }
        }

        public ICommand GoToNextViewCommand => goToNextViewCommand ?? (goToNextViewCommand = new Command(
            async () =>
            {
                Log.Information("WelcomeViewModel.GoToNextViewCommand");
                // An unprotected device only shows the security warning and stays here; every
                // later step needs a protected device.
                if (!IsDeviceProtected)
                {
                    ShowSecurityWarning = true;
                }
                else
                {
                    connectionService.SetDemoMode(false);
                    settingsService.UserReviewedWelcomeScreen = true;
                    // If privacy was reviewed, go to guided connect after Bluetooth LE permission
                    // is granted, and stay put if it is denied; otherwise the privacy view comes
                    // first.
                    if (settingsService.UserReviewedPrivacyScreen)
                    {
                        // Compares the platform name strings; Android skips the permission prompt.
                        var permissionGranted = Xamarin.Forms.Device.RuntimePlatform == Device.Android;
                        if (!permissionGranted)
                        {
                            permissionGranted = await OnShowPermission(PermissionType.BluetoothLE);
                        }
                        if (permissionGranted)
                        {
                            await NavigateTo(NavigationRoute.GuidedConnectView);
                        }
                    }
                    else
                    {
                        await NavigateTo(NavigationRoute.PrivacyView);
                    }
                }
            }));

        public ICommand StartDemoCommand => startDemoCommand ?? (startDemoCommand = new Command(async () =>
        {
            Log.Information("WelcomeViewModel.StartDemoCommand");
            // Demo mode is set before Connect is awaited, and navigation to home waits for that
            // call to finish.
            connectionService.SetDemoMode(true);
            await connectionService.Connect(true);
            await NavigateTo(NavigationRoute.HomeView);
        }));

        public string HtmlContent
        {
            get
            {
                // With the OTC section shown the plain welcome content is used, otherwise the CTC
                // variant; BaseUrl makes the same choice, so both refer to one content type.
                return contentHandler.HtmlContentFor(featureConfiguration.ShouldShowOtcSection
                    ? HtmlContentType.WelcomeScreen
                    : HtmlContentType.WelcomeScreenWithCtc, ContentSetting.Default);
            }
        }

        public string BaseUrl
        {
            get
            {
                return contentHandler.BaseUrlFor(featureConfiguration.ShouldShowOtcSection
                    ? HtmlContentType.WelcomeScreen
                    : HtmlContentType.WelcomeScreenWithCtc);
            }
        }

        public string TitleText => TextSource.GetText("Content.Welcome.Title");

        public string GetStartedButtonText => TextSource.GetText("GUI.Live.Button");

        public string TryTheAppText => TextSource.GetText("Content.DemoLive.Demo");

        public string DemoModeButtonText => TextSource.GetText("GUI.Demo.Button");

        public string CompatiblityLink => TextSource.GetText("Link.Compatibility.Link");

        public string SecurityWarningText
        {
            get
            {
                // Picks the iOS or Android popup text and falls back to the generic warning
                // description on any other platform.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    return TextSource.GetText("Security.Popup.Ios");
                }

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    return TextSource.GetText("Security.Popup.Android");
                }

                return TextSource.GetText("Security.Warning.Description");
            }
        }

        public async System.Threading.Tasks.Task OpenUrlAsync(string url)
        {
            await BrowserHelper.OpenUrlAsync(url);
        }

        public bool IsInternalTestMenuVisible
        {
            get
            {
                // Read from the environment configuration on each access.
                return environmentConfigurationService.InternalTestingMenuEnabled;
            }
        }

        public ICommand AddFakeSoundProcessorCommand => addFakeSoundProcessorCommand ?? (addFakeSoundProcessorCommand = new Command(async () =>
        {
            // Re-checks the environment on execution, since the command exists whether or not the
            // menu is visible.
            if (environmentConfigurationService.InternalTestingMenuEnabled == false)
            {
                Log.Debug("WelcomeViewModel.AddFakeSoundProcessorCommand not in correct environment");
                return;
            }

            // Continues only when the user confirms; cancelling leaves settings and navigation
            // unchanged.
            if (await AlertHelper.DoDisplayAlert(DisplayAlert, "Attention", "This debug option allows to test account creation and login flow without the need to connect to a SP. The app is not fully operational!\n Please uninstall the app after using this option.", "Ok", "Cancel"))
            {
                SetFakeSoundProcessorInformationToSettingServiceIfRequired();
                await NavigateTo(NavigationRoute.HomeView);
            }
        }));

        private void SetFakeSoundProcessorInformationToSettingServiceIfRequired()
        {
            // Demo mode is switched off whether or not placeholder data is written.
            settingsService.DemoMode = false;
            Log.Warning("Try to set dummy sound processor information.");
            // Writes a fixed left-side serial, model and processor family only when neither side
            // has a serial, so existing serial data is never overwritten.
            if (string.IsNullOrEmpty(settingsService.SerialRightSide) && string.IsNullOrEmpty(settingsService.SerialLeftSide))
            {
                var serialNumber = "3010170000001";
                var side = SmartApp.Core.Side.Left;

                settingsService.SetSerialNumber(side, serialNumber);
                settingsService.GetSoundProcessorModel(side);
                settingsService.SetSoundProcessorModel(side, "Oblalin 6 Max");
                settingsService.LastConnectedSoundProcessorFamily = SoundProcessorFamily.DualSoundProcessor;
                Log.Warning($"Set Serial number to: {serialNumber}, Model: {"Oblalin 6 Max"} on side: {side}.");
            }
            else
            {
                Log.Warning("Repository is not empty, do not change any settings");
            }
        }
    }
}
