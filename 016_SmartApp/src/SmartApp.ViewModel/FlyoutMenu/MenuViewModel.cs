/*
 * Builds the flyout menu's view state: localized labels, navigation commands created on first use,
 * firmware-update badge values and the grouped FlyoutItems list. Whether a firmware update is
 * available for either side, as reported by the connection service, decides whether a firmware
 * group heads the list and whether the first groups hide their separators. Handlers for firmware
 * progress, badge status, demo mode and logging messages either re-raise the firmware properties
 * or rebuild the whole list. Most commands call NavigateTo with a route. The locate-device command
 * first handles location permission, and the firmware command first picks a side.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Exceptions;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Helpers;
using SmartApp.Core.Messages;
using SmartApp.Core.Services;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Notifications;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using Xamarin.Essentials;
using Xamarin.Forms;
using SmartApp.Core.Events;
using Microsoft.AppCenter.Crashes;

namespace SmartApp.ViewModel.FlyoutMenu
{
    public partial class MenuViewModel : ViewModelBase
    {
        private readonly IConnectionService connectionService;
        private readonly IFeatureConfiguration featureConfiguration;
        private readonly ISettingsService settingsService;
        private readonly IFirmwareUpdateService firmwareUpdateService;
        private MvxSubscriptionToken connectionStatusToken;
        private readonly IMvxMessenger messenger;
        private ICommand showSimulateSignalsViewModel;
        private ICommand showHearingTracker;
        private ICommand showLocateDeviceViewModel;
        private ICommand showLogging;
        private ICommand showAboutViewModel;
        private ICommand showRemoteLiveAssist;
        private ICommand showOnlineSupportViewModel;
        private ICommand startRfuUpdateProcess;
        private ICommand profileViewCommand;
        private ICommand accountAndDevicesViewCommand;
        private ICommand startRegistrationProcess;
        private MvxSubscriptionToken checkForRfuUpdatesToken;
        private readonly IAccountSettingsService accountSettingsService;
        private readonly IBadgeService badgeService;
        private readonly IExceptionTrackingService exceptionTrackingService;
        private bool isActivityIndicatorVisible;

        /// <summary>
        /// UpdateFlyoutMenuItems replaces this with a new collection instead of editing it in
        /// place, so bindings learn of new groups through PropertyChanged on this property, not
        /// through collection events.
        /// </summary>
        public ObservableCollection<GroupedMenuModel> FlyoutItems { get; private set; }

        public bool IsActivityIndicatorVisible
        {
            get => isActivityIndicatorVisible;
            // Raises the change notification on every assignment, even when the value is
            // unchanged.
            set
            {
                isActivityIndicatorVisible = value;
                RaisePropertyChanged(nameof(IsActivityIndicatorVisible));
            }
        }

        /// <summary>
        /// Used to track whether the user enabled logging or not.
        /// </summary>
        public bool IsLoggingMenuEnabled { get; set; }

        /// <summary>
        /// True on every runtime platform except iOS.
        /// </summary>
        public bool ShowForgetDevicesLink => Xamarin.Forms.Device.RuntimePlatform != Device.iOS;

        /// <summary>
        /// Each command is created on the first get through ??= and kept in its backing field, so
        /// bindings receive the same instance on every read.
        /// </summary>
        public ICommand ShowAboutViewModel =>
            showAboutViewModel ??= new Command(async () => await NavigateTo(NavigationRoute.AboutView, false, true));

        public ICommand ShowOnlineSupportViewModel =>
            showOnlineSupportViewModel ??= new Command(async () => await NavigateTo(NavigationRoute.OnlineSupportView, false, true));

        /// <summary>
        /// Navigates nowhere: it only sends an ActivateLoggingMessage through MessagingCenter,
        /// using the message type's name as the key that receivers must subscribe with.
        /// </summary>
        public ICommand ShowLogging =>
            showLogging ??= new Command(async () =>
            {
                MessagingCenter.Send(new ActivateLoggingMessage(), nameof(ActivateLoggingMessage));
            });

        /// <summary>
        /// The permission steps differ by platform: Android starts location updates and iOS
        /// requests when-in-use permission. Any exception is tracked and swallowed, so the steps
        /// after the catch still run.
        /// </summary>
        public ICommand ShowLocateDeviceViewModel =>
            showLocateDeviceViewModel ??= new Command(async () =>
            {
                try
                {
                    if (Mvx.IoCProvider.Resolve<IDeviceSettings>().Platform == PlatformType.Android)
                    {
                        await Mvx.IoCProvider.Resolve<ILocationManagerService>().RequestLocationUpdates();
                    }

                    var permissionService = Mvx.IoCProvider.Resolve<IPermissionService>();
                    if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
                    {
                        // Passes OnShowPermission as the first callback and one that does nothing
                        // as the second; a false result means the permission was not obtained.
                        bool requestPermission = await permissionService.RequestLocationPermissionsWhenInUseIfNeeded(
                            OnShowPermission, 
                            permission => Task.CompletedTask);
                        if (!requestPermission)
                        {
                            // App settings open only when the alert's task yields true; cancelling
                            // leaves the user on the menu until navigation continues below.
                            if (await DisplayAlert.Invoke(
                                TextSource.GetText("System.Notification.Location.PairingRationalSetting.Title"),
                                TextSource.GetText("System.Notification.Location.WhileUsing"),
                                TextSource.GetText("System.Notification.Location.PairingRationalSetting.Acknowledge"),
                                TextSource.GetText("GUI.Generic.Cancel")))
                            {
                                Xamarin.Forms.DependencyService.Get<IAppSettings>().Open();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The ?? string.Empty keeps the dictionary value non-null, and the flattened
                    // exception text is attached as Exception.txt together with a tag naming this
                    // command.
                    exceptionTrackingService.TrackException(
                        ex,
                        new Dictionary<string, string>
                        {
                            {"Failed to check location usage permission status:", ex.Message ?? string.Empty },
                            { "Where", $"{nameof(MenuViewModel)}: {nameof(ShowLocateDeviceViewModel)}" }
                        },
                        ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(ex), "Exception.txt"));
                }

                // Runs whether or not the permission steps succeeded: it marks background location
                // as reviewed, refreshes the badge binding, then navigates.
                settingsService.UserReviewedBackgroundLocation = true;
                await RaisePropertyChanged(() => AndroidBackgroundLocationBadgeText);
                await NavigateTo(NavigationRoute.LocateDevicesView, false, true);
            });

        public ICommand ShowHearingTracker =>
            showHearingTracker ??= new Command(async () => await NavigateTo(NavigationRoute.SoundProcessorInfoView, false, true));

        public ICommand ShowSimulateSignalsViewModel =>
            showSimulateSignalsViewModel ??= new Command(async () => await NavigateTo(NavigationRoute.SimulateSignalsView, false, true));

        public ICommand NavigateToProfileViewCommand =>
           profileViewCommand ??= new Command(async () => await NavigateTo(NavigationRoute.ProfileView, false, true));

        /// <summary>
        /// Does nothing when neither side has an update. When both do, Right wins; with only Left,
        /// Enum.GetName yields "Left", which goes into the route payload under the key "side".
        /// </summary>
        public ICommand StartRFUUpdateProcess =>
                startRfuUpdateProcess ??= new Command(async () =>
                {
                    if (connectionService.IsFirmwareUpdateAvailable(Side.Right) || connectionService.IsFirmwareUpdateAvailable(Side.Left))
                    {
                        var side = connectionService.IsFirmwareUpdateAvailable(Side.Right) ? Side.Right : Side.Left;
                        var sideName = Enum.GetName(side.GetType(), side);
                        var payload = new List<(string key, string value)>
                        {
                            ("side", sideName)
                        };

                        await NavigateTo(NavigationRoute.RFUUpdateStartView.SetValueInPayload(payload), false, true);
                    }
                });

        public string LocateDeviceText => TextSource.GetText("GUI.BurgerMenu.Locate");

        public string ForgetDevicesText => TextSource.GetText("Account.ForgetDevices");

        public string HearingTrackerText => TextSource.GetText("GUI.BurgerMenu.HearingTracker");

        public string DataLogText => TextSource.GetText("GUI.BurgerMenu.Datalog");

        public string SignalsText => TextSource.GetText("GUI.BurgerMenu.Signals");

        public string RemoteAlertText => TextSource.GetText("GUI.BurgerMenu.RemoteAlert");

        public string SoundProcessorsText => TextSource.GetText("GUI.BurgerMenu.SoundProcessors");

        public string OnlineSupportText => TextSource.GetText("GUI.BurgerMenu.OnlineSupport");

        public string CustomerSupportText => TextSource.GetText("GUI.BurgerMenu.CustomerSupport");

        public string CompatibilityText => TextSource.GetText("GUI.BurgerMenu.Compatibility");

        public string AboutText => TextSource.GetText("GUI.BurgerMenu.About");

        public string RemoteLiveAssistText => TextSource.GetText("GUI.BurgerMenu.RemoteLiveAssist");

        public string UnpairText => TextSource.GetText("GUI.BurgerMenu.Unpair");

        public string RegistrationText => TextSource.GetText("Registration.BurgerMenu.Title");

        public string AccountAndDevicesText => TextSource.GetText("GUI.BurgerMenu.AccountAndDevices");

        public string FirmwareUpgradeText => TextSource.GetText("RFU.Menu.Title");

        /// <summary>
        /// True when either side has an update; both the badge text and the menu layout depend on
        /// it.
        /// </summary>
        public bool FirmwareUpdateAvailable => connectionService.IsFirmwareUpdateAvailable(Side.Right) || connectionService.IsFirmwareUpdateAvailable(Side.Left);

        public bool FirmwareUpgradeIsInProgress => firmwareUpdateService.FirmwareUpgradeIsInProgress;

        /// <summary>
        /// Empty when no update is available; otherwise the badge number as a string, so 2 gives
        /// "2". The setter ignores its value and only raises the change notification.
        /// </summary>
        public string FirmwareBadgeText
        {
            get
            {
                if (!FirmwareUpdateAvailable)
                {
                    return string.Empty;
                }

                return FirmwareCount.ToString();
            }

            set => RaisePropertyChanged(() => FirmwareBadgeText);
        }

        public int FirmwareCount => badgeService.RfuBadgeNumber;

        /// <summary>
        /// The getter always returns an empty string; assigning only raises the notification so
        /// bindings read it again.
        /// </summary>
        public string AndroidBackgroundLocationBadgeText
        {
            get => string.Empty;
            set => RaisePropertyChanged(() => AndroidBackgroundLocationBadgeText);
        }

        /// <summary>
        /// Re-raises the location badge each time the view appears.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            RaisePropertyChanged(() => AndroidBackgroundLocationBadgeText);
        }

        /// <summary>
        /// Only Started and Completed refresh the firmware bindings; every other progress value is
        /// ignored.
        /// </summary>
        private void HandleProgressChanged(object sender, FirmwareUpdateProgressChangedEventArgs firmwareUpdateProgress)
        {
            switch (firmwareUpdateProgress.Progress)
            {
                case Core.Enumerations.FirmwareUpdateProgress.Started:
                    {
                        UpdateRfuFlyoutMenuItem();
                        break;
                    }

                case Core.Enumerations.FirmwareUpdateProgress.Completed:
                    {
                        UpdateRfuFlyoutMenuItem();
                        break;
                    }
            }
        }

        /// <summary>
        /// Raises the four firmware properties so bindings read them again from the services; it
        /// does not rebuild FlyoutItems.
        /// </summary>
        private void UpdateRfuFlyoutMenuItem()
        {
            RaisePropertyChanged(() => FirmwareUpdateAvailable);
            RaisePropertyChanged(() => FirmwareCount);
            RaisePropertyChanged(() => FirmwareBadgeText);
            RaisePropertyChanged(() => FirmwareUpgradeIsInProgress);
        }

        private void OnConnectionStatus(ConnectStatusMessage message)
        {
        }

        /// <summary>
        /// Builds a fresh list in order: a firmware group only when an update exists, then sound
        /// processors, about, and an empty group, giving four groups with an update and three
        /// without. Menu items copy their text when built, so badge or label changes show only
        /// after another rebuild.
        /// </summary>
        private void UpdateFlyoutMenuItems()
        {
            var flyoutItems = new ObservableCollection<GroupedMenuModel>();
            // When an update is shown, the firmware and sound-processor groups both drop their
            // separators; the about group and the empty trailing group always keep theirs.
            var disableGroupSeparator = FirmwareUpdateAvailable;

            var groupRfu = new GroupedMenuModel(disableGroupSeparator);

            if (FirmwareUpdateAvailable)
            {
                if (FirmwareUpdateAvailable)
                {
                    // BadgeCount receives a copy of FirmwareBadgeText taken at build time, not a
                    // binding to it.
                    groupRfu.Add(new MenuItemModel { Name = FirmwareUpgradeText, BadgeCount = FirmwareBadgeText, PageNavigationCommand = StartRFUUpdateProcess, BadgeEnabled = true, IsEnabled = true });
                }

                flyoutItems.Add(groupRfu);
            }

            var groupSoundProcessors = new GroupedMenuModel(disableGroupSeparator)
            {
                new MenuItemModel{ Name = DataLogText, PageNavigationCommand = ShowHearingTracker, IsEnabled = true },
                new MenuItemModel{ Name = LocateDeviceText, PageNavigationCommand = ShowLocateDeviceViewModel, IsEnabled = true },
                new MenuItemModel { Name = SignalsText, PageNavigationCommand = ShowSimulateSignalsViewModel, IsEnabled = true }
            };

            var groupAbout = new GroupedMenuModel(false)
            {
                new MenuItemModel { Name = OnlineSupportText, PageNavigationCommand = ShowOnlineSupportViewModel, IsEnabled = true },
                new MenuItemModel { Name = AboutText, PageNavigationCommand = ShowAboutViewModel, IsEnabled = true },
            };

            flyoutItems.Add(groupSoundProcessors);

            flyoutItems.Add(groupAbout);

            flyoutItems.Add(new GroupedMenuModel(false));

            // Empties the previous collection, so anything still holding that instance sees no
            // items, before the reference is swapped.
            FlyoutItems.Clear();

            FlyoutItems = flyoutItems;

            // Needed because the property now points to a different instance and bindings would
            // otherwise keep the old one.
            RaisePropertyChanged(() => FlyoutItems);
        }

        /// <summary>
        /// Raises the firmware bindings first, then rebuilds the list so the firmware group appears
        /// or disappears to match availability.
        /// </summary>
        private void UpdateFlyoutMenuItems(UpdateRfuBadgeIconStatusActionMessage msg)
        {
            UpdateRfuFlyoutMenuItem();
            UpdateFlyoutMenuItems();
        }

        private void OnMenuItemChangeActivity(ActivateLoggingMenuMessage message)
        {
            // Only ever set to true here; nothing in this class turns it off again.
            IsLoggingMenuEnabled = true;
            RaisePropertyChanged(() => IsLoggingMenuEnabled);
        }

        private void OnDemoModeChanged(DemoModeStatusMessage msg)
        {
            // A demo-mode change rebuilds the whole flyout list.
            UpdateFlyoutMenuItems();
        }
    }
}
