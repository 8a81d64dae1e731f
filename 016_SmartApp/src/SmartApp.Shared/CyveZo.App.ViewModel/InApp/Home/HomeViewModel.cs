using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Environment = System.Environment;
using Timer = System.Timers.Timer;
using Task = System.Threading.Tasks.Task;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Serilog;

using SmartApp.Core;
using SmartApp.Core.Exceptions;
using SmartApp.Core.Events;
using SmartApp.Core.Helpers;
using SmartApp.Core.Services;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Notifications;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Tracking;
using SmartApp.ViewModel.InApp.ProgramSelection;
using SmartApp.ViewModel.InApp.RemoteLiveAssist;
using IAppSettings = SmartApp.Core.Interfaces.IAppSettings;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Messages;

namespace SmartApp.ViewModel.InApp.Home
{
    /// <summary>
    /// Computed properties here have no backing state of their own, so every handler that changes
    /// connection, device or program state must raise notifications for the getters that depend on
    /// it, or bound views show stale values.
    /// </summary>
    public class HomeViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Progress bar colour while neither connecting nor offering guided connect;
        /// UpdateConnectionProgressBarState picks one of these three colours.
        /// </summary>
        private static readonly Color CONNECTION_STATE_PROGRESS_BAR_DEFAULT_COLOR = Color.Orange;
        /// <summary>
        /// Colour used while the overall connection status is ConnectingSoundProcessor, which takes
        /// priority over the other two colours.
        /// </summary>
        private static readonly Color CONNECTION_STATE_PROGRESS_BAR_CONNECTING_COLOR = Color.Green;
        /// <summary>
        /// Colour used when CanEnterGuidedConnect is true, signalling that the user can start
        /// guided connect.
        /// </summary>
        private static readonly Color CONNECTION_STATE_PROGRESS_BAR_FAILED_TO_CONNECT_TO_SP_COLOR = Color.DarkRed;

        /// <summary>
        /// Guards lazy creation of the shared instance in the Instance getter so concurrent first
        /// reads build just one object through that path.
        /// </summary>
        private static readonly object singletonLock = new object();

        private const string REGISTRATION_LOGGING_CATEGORY = "SP Registration - HomeView";
        private const string INFO_LOGGING_CATEGORY = "Info - HomeView";
        private const string FW_LOGGING_CATEGORY = "FirmwareVersion - HomeView";
        /// <summary>
        /// Title shown in the logging view; also the initial value of loggingTitle and reassigned
        /// each time the logging view is toggled.
        /// </summary>
        private const string LOGGING_VIEW_DEFAULT_VALUE = "CallanoId: No CallanoId available!";

        /// <summary>
        /// Reconnection grace period in milliseconds; with AutoReset false the timer raises Elapsed
        /// once, 15 seconds after Start.
        /// </summary>
        private const int CONNECTION_PROGRESS_MONITOR_TIME_OUT_IN_MS = 15000;

        /// <summary>
        /// Raw flag behind ShowConnectionStatus; HandleViewAppearing sets the field directly and
        /// relies on UpdateConnectionProperties to raise the notification.
        /// </summary>
        private bool showConnectionStatus;
        private Task appRegistrationTask;

        private readonly IConnectionService connectionService;
        private readonly IFeatureConfiguration featureConfiguration;
        private readonly IMvxMessenger messenger;
        private readonly IBadgeService badgeService;
        private readonly IProgramRepository programRepository;
        private readonly ISettingsService settingsService;

        private readonly INetworkActivityService networkActivityService;
        private static readonly Nito.AsyncEx.AsyncLock appRegistrationLockObject = new Nito.AsyncEx.AsyncLock();
        /// <summary>
        /// Backing field for Instance, created on first access under singletonLock.
        /// </summary>
        private static HomeViewModel instance;

        private readonly IApplicationActivityService applicationActivityService;

        private bool showConnectionStateProgressBar;
        private Color connectionStateProgressBarColor;
        private int connectionStateProgressBarProgress;

        /// <summary>
        /// One-shot monitor started when no sound processor is connected; its Enabled flag is read
        /// by CanEnterGuidedConnect, so a running timer blocks guided connect.
        /// </summary>
        private readonly Timer connectionProgressMonitorTimer;
        private readonly INotificationRepository notificationRepository;

        /// <summary>
        /// Raised with the side whose microphone volume changed, from OnDeviceUpdate, so the view
        /// can redraw that side's control.
        /// </summary>
        public event EventHandler<Side> VolumeLevelChanged;
        public event EventHandler<Side> StreamingLevelChanged;
        /// <summary>
        /// Raised after every ConnectStatusMessage so the view can re-layout left and right
        /// controls.
        /// </summary>
        public event EventHandler SideAvailabilityChanged;
        public event EventHandler DeviceUpdated;
        private ICommand showInformationView;
        private ICommand showEqualizerViewCommand;
        private ICommand showGuidedConnectCommand;
        private ICommand unlockCommand;
        private Command<string> deleteProgramCommand;
        private string analyticsStatusMessage;

        private bool isProgramUdpChangeNotificationVisible;
        private string udpPopupMessageText;
        private readonly IFirmwareUpdateService firmwareUpdateService;
        private readonly IExceptionTrackingService exceptionTrackingService;
        private readonly IAccountSettingsService accountSettingsService;
        private ICommand exitDemoModeCommand;
        private ICommand forgetDeviceAndNavigateToWelcomeView;
        private readonly IDeviceSettings deviceSettings;
        private readonly IPermissionService permissionService;
        /// <summary>
        /// Holds the messenger subscription tokens; MvvmCross messenger subscriptions are dropped
        /// when their token is garbage collected, so they must be kept here for the view model's
        /// lifetime.
        /// </summary>
        private readonly List<MvxSubscriptionToken> subscriptionTokens = new List<MvxSubscriptionToken>();

        /// <summary>
        /// The order of steps matters: services are resolved first, ProgramSelector is created
        /// before it is filled, and the timer is created before SetConnectionProgressTimerIfNeeded
        /// may start it at the end.
        /// </summary>
        public HomeViewModel()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("HomeView");
            ScreenName = ScreenNameType.Home;
            connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            featureConfiguration = Mvx.IoCProvider.Resolve<IFeatureConfiguration>();
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            accountSettingsService = Mvx.IoCProvider.Resolve<IAccountSettingsService>();
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
            applicationActivityService = Mvx.IoCProvider.Resolve<IApplicationActivityService>();
            notificationRepository = Mvx.IoCProvider.Resolve<INotificationRepository>();
            firmwareUpdateService = Mvx.IoCProvider.Resolve<IFirmwareUpdateService>();
            exceptionTrackingService = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();
            badgeService = Mvx.IoCProvider.Resolve<IBadgeService>();
            deviceSettings = Mvx.IoCProvider.Resolve<IDeviceSettings>();
            permissionService = Mvx.IoCProvider.Resolve<IPermissionService>();
            environmentConfigurationService = Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>();
            // Low battery and connection issues are reported by default; demo mode and
            // synchronisation turn this off later.
            NotifyOnConnectionOrLowBatteryLevelIssues = true;
            isLoggingEnabled = false;

            ProgramSelector = new ProgramSelector();

            // Taps on program items in the selector are routed to HandleMenuItemSelectRequested,
            // which asks the connection service to switch programs.
            ProgramSelector.MenuItemSelectRequested += HandleMenuItemSelectRequested;
            // Initial fill of the selector from the repository, before any repository events are
            // hooked, so the first binding already shows programs.
            UpdateProgramSelectorWithRepositoryItems();

            networkActivityService = Mvx.IoCProvider.Resolve<INetworkActivityService>();

            connectionService.ActiveProgramChanged += HandleActiveProgramChanged;
            connectionService.SoundProcessorStateChanged += HandleSoundProcessorStateChanged;
            connectionService.MixInModeChanged += HandleMixedInModeChanged;
            applicationActivityService.AppEnteredForeground += HandleAppEnteredForeground;
            connectionService.RepositorySynchronizationStarted += HandleRepositorySynchronizationStarted;
            connectionService.RepositorySynchronizationEnded += HandleRepositorySynchronizationEnded;
            connectionService.ConnectionModeChanged += HandleConnectionModeChanged;
            // Keeps the selector in step with single adds, removes and replaces in the repository;
            // detached during repository synchronisation to avoid item-by-item churn.
            programRepository.DataSource.CollectionChanged += HandleProgramCollectionChange;
            programRepository.RepositoryTypeChanged += HandleProgramRepositoryTypeChanged;
            // AutoReset false makes the timer fire a single Elapsed event per Start instead of
            // repeating every 15 seconds.
            connectionProgressMonitorTimer = new Timer(CONNECTION_PROGRESS_MONITOR_TIME_OUT_IN_MS)
            { AutoReset = false };
            LoggingData = new ObservableCollection<LoggingDataRow>();

            firmwareUpdateService.UpdateProgressChanged += HandleRfuProgressChanged;
            SubscribeToAndHandleApplicationMessages();

            // Starts the reconnection grace period at launch when processors were paired before
            // but none is connected yet, so guided connect is held back while an automatic
            // reconnect may still succeed.
            if (!DemoModeEnabled && connectionService.SoundProcessorsConfiguredPreviously && !SoundProcessorConnected)
            {
                SetConnectionProgressTimerIfNeeded(true);
            }
        }

        #endregion

        #region Properties

        public bool ShowConnectionStatus
        {
            // The connection status banner is hidden whenever the low battery warning is showing,
            // so the two never appear at once.
            get => showConnectionStatus && !ShowBatteryWarning;

            set
            {
                showConnectionStatus = value;
                this.RaisePropertyChanged("ShowConnectionStatus");
            }
        }

        /// <summary>
        /// True when notifications are on, either side reports Low battery, the user is not
        /// dragging a volume control and nothing is muted; a muted or changing volume takes
        /// priority over the battery banner.
        /// </summary>
        public bool ShowBatteryWarning => NotifyOnConnectionOrLowBatteryLevelIssues && (LeftBatteryLowWarning || RightBatteryLowWarning) && !VolumeLevelChanging && !MasterVolumeMuted;

        /// <summary>
        /// Checks run in priority order: connecting (and not yet connected), then muted while
        /// connected, then disconnected, else connected; for example a connected and muted state
        /// yields the VolumeMuted text even if a connection attempt is still flagged.
        /// </summary>
        public string DeviceStatusText
        {
            get
            {
                if (SoundProcessorConnectionInProgress && !SoundProcessorConnected )
                {
                    return TextSource.GetText("MainScreen.ConnectStatus.Connecting");
                }
                if (MasterVolumeMuted && SoundProcessorConnected)
                {
                    return TextSource.GetText("MainScreen.ConnectStatus.VolumeMuted");
                }
                if (!SoundProcessorConnected)
                {
                    return TextSource.GetText("MainScreen.ConnectStatus.Disconnected");
                }

                return TextSource.GetText("MainScreen.ConnectStatus.Connected");
            }
        }

        public string LowBatteryWarningText => TextSource.GetText("GUI.Signal.LowBattery");

        /// <summary>
        /// The muted icon replaces the connected icon whenever any microphone or streaming channel
        /// on either side is muted.
        /// </summary>
        public string StatusIcon => MasterVolumeMuted ? "volume_muted" : "connected_unilat";

        /// <summary>
        /// True when both sides have a sound processor assigned, regardless of whether they are
        /// currently available.
        /// </summary>
        public bool BilateralConnectionEstablished => connectionService.Devices[Side.Right].HasSoundProcessor && connectionService.Devices[Side.Left].HasSoundProcessor;

        /// <summary>
        /// With two processors assigned both sides must be available to count as connected;
        /// otherwise any connected processor is enough, so one missing side of a pair shows as
        /// disconnected.
        /// </summary>
        public bool SoundProcessorConnected => BilateralConnectionEstablished ? (LeftSideAvailable && RightSideAvailable) : connectionService.IsAnySoundProcessorConnected();

        /// <summary>
        /// Set by UpdateConnectionProgressBarState from the overall connection status and cleared
        /// when the reconnection timer elapses.
        /// </summary>
        public bool SoundProcessorConnectionInProgress { get; set; }

        /// <summary>
        /// Raises change notifications for every connection, mute and battery dependent getter;
        /// call it after any change to device availability, volume or mute state so the bound view
        /// re-reads them.
        /// </summary>
        public void UpdateConnectionProperties()
        {
            this.RaisePropertyChanged("SoundProcessorConnected");
            this.RaisePropertyChanged("ShowConnectionStatus");
            this.RaisePropertyChanged("DeviceStatusText");
            this.RaisePropertyChanged("StatusIcon");
            this.RaisePropertyChanged("MasterVolumeMuted");
            this.RaisePropertyChanged("ShowBatteryWarning");
            this.RaisePropertyChanged("UnilateralSpVolumeMuted");
            this.RaisePropertyChanged("MutedSpSideIcon");

            this.RaisePropertyChanged("BilateralConnectionEstablished");
            this.RaisePropertyChanged("LeftSideAvailable");
            this.RaisePropertyChanged("RightSideAvailable");
            this.RaisePropertyChanged("LeftBatteryLowWarning");
            this.RaisePropertyChanged("RightBatteryLowWarning");
            this.RaisePropertyChanged("SoundProcessorConnectionInProgress");
            this.RaisePropertyChanged("MutedSpSideIconIsVisible");
       }

        /// <summary>
        /// Lazily creates the shared view model under singletonLock and returns the same object on
        /// later reads.
        /// </summary>
        public static HomeViewModel Instance
        {
            get
            {
                lock (singletonLock)
                {
                    return instance ?? (instance = new HomeViewModel());
                }
            }
        }

        /// <summary>
        /// The command body does nothing unless CanShowEqualizerView holds when it runs; the cached
        /// command is created once on first access.
        /// </summary>
        public ICommand ShowEqualizerViewCommand => showEqualizerViewCommand ??
                                              (showEqualizerViewCommand = new Command(async() =>
                                              {
                                                    if( CanShowEqualizerView )
                                                    {
                                                        if (deviceSettings.Platform == Core.Enumerations.PlatformType.iOS)
                                                        {
                                                            // On iOS, location updates are requested before the
                                                            // permission check so the location manager is
                                                            // running when permission is granted.
                                                            await Mvx.IoCProvider.Resolve<ILocationManagerService>().RequestLocationUpdates();

                                                            // Clearing the already-asked flag lets
                                                            // OnShowPermission show its rationale again, since
                                                            // it returns false without asking once the flag is
                                                            // set.
                                                            settingsService.ClearAlreadyAskedToGrantPermission(PermissionType.Location);

                                                            bool permissionGranted = await permissionService.RequestLocationPermissionsWhenInUseIfNeeded(OnShowPermission, OnPermissionRefused);
                                                            if (!permissionGranted)
                                                            {
                                                                // When permission is refused the user is offered a
                                                                // shortcut to the app settings; navigation to the
                                                                // equalizer still happens whatever the answer.
                                                                bool result = await DisplayAlert(TextSource.GetText("System.Notification.Location.PairingRationalSetting.Title"),
                                                                    TextSource.GetText("System.Notification.Location.WhileUsing"),
                                                                    TextSource.GetText("System.Notification.Location.PairingRationalSetting.Acknowledge"),
                                                                    TextSource.GetText("GUI.Generic.Cancel"));

                                                                if (result)
                                                                {
                                                                    DependencyService.Get<IAppSettings>().Open();
                                                                }
                                                            }
                                                        }

                                                        // The payload carries the active program's Id, so
                                                        // the equalizer view edits the program currently
                                                        // selected in ProgramSelector.
                                                        if (featureConfiguration.RequiresDualEqualizers)
                                                        {
                                                            await NavigateTo(NavigationRoute.DualEqualizerView
                                                                .SetValueInPayload("ProgramId", ActiveProgram.Id), false, true);
                                                        }
                                                        else
                                                        {
                                                            await NavigateTo(NavigationRoute.EqualizerView
                                                                .SetValueInPayload("ProgramId", ActiveProgram.Id), false, true);
                                                        }
                                                    }
                                                }));

        public ICommand ExitDemoModeCommand => exitDemoModeCommand ??
                                               (exitDemoModeCommand = new Command(async () => await NavigateToWelcomeView()));

        /// <summary>
        /// Asks for confirmation first; on Delete it wipes all sound processor settings and data,
        /// refreshes every property, pops to root and shows the welcome view.
        /// </summary>
        public ICommand ForgetDeviceAndNavigateToWelcomeView => forgetDeviceAndNavigateToWelcomeView ??
                                                                (forgetDeviceAndNavigateToWelcomeView = new Command(async () =>
                                                                {
                                                                    var title = string.Empty;
                                                                    var msg = TextSource.GetText("Account.ForgetDevices");
                                                                    var ok = TextSource.GetText("GUI.Generic.Delete");
                                                                    var no = TextSource.GetText("GUI.Generic.Cancel");
                                                                    if (await DisplayAlert(title, msg, ok, no))
                                                                    {
                                                                        Log.Logger.Information("ForgetDeviceAndNavigateToWelcomeView called in HomeViewModel");
                                                                        await connectionService.ResetAllSoundProcessorSettingsAndData();
                                                                        await RaiseAllPropertiesChanged();
                                                                        await GoToRoot(true);

                                                                        // Resetting this flag makes the welcome screen count
                                                                        // as not yet reviewed after the devices are
                                                                        // forgotten.
                                                                        settingsService.UserReviewedWelcomeScreen = false;
                                                                        await NavigateGoToRoot(NavigationRoute.WelcomeView);
                                                                    }
                                                                }));

        public async Task NavigateToWelcomeView()
        {
            connectionService.SetDemoMode(true);
            await NavigateGoToRoot(NavigationRoute.WelcomeView);
        }

        /// <summary>
        /// Guided connect opens only while CanEnterGuidedConnect is true, which excludes demo mode
        /// and a running reconnection timer.
        /// </summary>
        public ICommand ShowGuidedConnectCommand => showGuidedConnectCommand ??
                                                             ( showGuidedConnectCommand = new Command(async () =>
                                                           {
                                                               if( CanEnterGuidedConnect )
                                                               {
                                                                   await NavigateTo(NavigationRoute.GuidedConnectView, false, true);
                                                               }
                                                           }));

        /// <summary>
        /// Demo mode swaps in a separate header logo image.
        /// </summary>
        public string HeaderLogoFilePath => settingsService.DemoMode ? "header_logo_demo@2x.png" : "header_logo@2x.png";

        public string BackgroundImage => GetBackgroundImageForActiveProgram();

        /// <summary>
        /// Shows the left-side image when a left serial is stored, otherwise the right-side image,
        /// even if no serial is stored at all.
        /// </summary>
        public string UnilateralImageIcon => !string.IsNullOrEmpty(settingsService.SerialLeftSide) ? "left_side.png" : "right_side.png";

        /// <summary>
        /// BackgroundLocationUpdateAvailable is constantly false, so the badge text is empty unless
        /// a firmware update is available on either side, in which case it shows the badge service
        /// total, for example "2".
        /// </summary>
        public string ApplicationBadgeText =>
            FirmwareUpdateAvailable == false && BackgroundLocationUpdateAvailable == false
                ? string.Empty
                : ApplicationBadgeCount.ToString();
        public int ApplicationBadgeCount => badgeService.TotalBadgeNumber;

        public bool FirmwareUpdateAvailable =>
            connectionService.IsFirmwareUpdateAvailable(Side.Left) ||
            connectionService.IsFirmwareUpdateAvailable(Side.Right);

        public bool BackgroundLocationUpdateAvailable => false;

        /// <summary>
        /// Bimodal and Synchronized both count as two-sided operation; Unilateral does not.
        /// </summary>
        public bool BiLateralMode => (connectionService.ConnectionMode == ConnectionMode.Bimodal) ||
                                     (connectionService.ConnectionMode == ConnectionMode.Synchronized);

        public bool RightSideAvailable => connectionService.Devices[Side.Right].Available;

        public bool LeftSideAvailable => connectionService.Devices[Side.Left].Available;

        /// <summary>
        /// True when the selected program item supports streaming volume; with no selected item it
        /// is false.
        /// </summary>
        public bool WirelessProgramIsSelected
        {
            get
            {
                var activeProgramItem =
                    ProgramSelector.ProgramItems.FirstOrDefault(item => item.Selected);

                return activeProgramItem != null && activeProgramItem.SupportsStreamingVolume;
            }
        }

        /// <summary>
        /// Uses the left device's volume when the left side is available, otherwise falls back to
        /// the right device even if that side is also unavailable.
        /// </summary>
        public string VolumeLevelUniLateral => !connectionService.Devices[Side.Left].Available
            ? connectionService.Devices[Side.Right].VolumeLevel.ToString()
            : connectionService.Devices[Side.Left].VolumeLevel.ToString();

        public string VolumeLevelRight => connectionService.Devices[Side.Right].VolumeLevel.ToString();

        public string VolumeLevelLeft => connectionService.Devices[Side.Left].VolumeLevel.ToString();

        /// <summary>
        /// Shows "-" instead of a number when the selected program has no streaming volume.
        /// </summary>
        public string StreamingVolumeLevelRight =>
            WirelessProgramIsSelected 
            ? connectionService.Devices[Side.Right].StreamingLevel.ToString()
            : "-";

        public string StreamingVolumeLevelLeft =>
            WirelessProgramIsSelected 
            ? connectionService.Devices[Side.Left].StreamingLevel.ToString()
            : "-";

        /// <summary>
        /// Same side choice as VolumeLevelUniLateral, combined with the "-" placeholder when no
        /// wireless program is selected.
        /// </summary>
        public string StreamingVolumeLevelUniLateral =>
          
          !connectionService.Devices[Side.Left].Available
            ?
            WirelessProgramIsSelected 
                ? connectionService.Devices[Side.Right].StreamingLevel.ToString()
                : "-"
            :
            
            WirelessProgramIsSelected
                ? connectionService.Devices[Side.Left].StreamingLevel.ToString()
                : "-";
        public bool DemoModeEnabled => settingsService.DemoMode;

        public string DemoModeText => TextSource.GetText("GUI.BurgerMenu.ExitDemo");

        /// <summary>
        /// Demo mode always allows the equalizer; otherwise no side may be in live listen mode, at
        /// least one processor must be connected and a program must be selected.
        /// </summary>
        public bool CanShowEqualizerView => settingsService.DemoMode || ( !connectionService.IsAnySoundProcessorInLiveListenMode() && connectionService.IsAnySoundProcessorConnected() && ActiveProgram != null);

        public string MenuIconToolTip => TextSource.GetText("ContextualSupport.Homescreen.07");
        public string RadialIconToolTip => TextSource.GetText("ContextualSupport.Homescreen.01");
        public string VolumeToolTip => TextSource.GetText("ContextualSupport.Homescreen.02");

        public string SliderIconToolTip => TextSource.GetText("ContextualSupport.Homescreen.02");
        public string ExpandIconToolTip => TextSource.GetText("ContextualSupport.Homescreen.04");
        public string InfoIconToolTip => TextSource.GetText("ContextualSupport.Homescreen.06");
        public string EqualizerIconToolTip => TextSource.GetText("ContextualSupport.Homescreen.05");
        public string DifferentConnectedSoundProcessorsText => TextSource.GetText("GuidedConnect.Synced.Description01");

        public string MissingProgramsText => TextSource.GetText("GuidedConnect.Synced.Description02");

        public string UdpPopupMessageText
        {
            get => udpPopupMessageText;

            set
            {
                udpPopupMessageText = value;
                this.RaisePropertyChanged("UdpPopupMessageText");
            }
        }

        /// <summary>
        /// Hiding the bar also resets its progress to 0 so it starts empty next time it appears.
        /// </summary>
        public bool ShowConnectionStateProgressBar
        {
            get => showConnectionStateProgressBar;

            set
            {
                showConnectionStateProgressBar = value;
                if (!showConnectionStateProgressBar)
                {
                    ConnectionStateProgressBarProgress = 0;
                }
                RaisePropertyChanged(() => ShowConnectionStateProgressBar);
            }
        }

        public int ConnectionStateProgressBarProgress
        {
            get => connectionStateProgressBarProgress;

            set
            {
                connectionStateProgressBarProgress = value;
                RaisePropertyChanged(() => ConnectionStateProgressBarProgress);
            }
        }

        public Color ConnectionStateProgressBarColor
        {
            get => connectionStateProgressBarColor;
            set
            {
                connectionStateProgressBarColor = value;
                RaisePropertyChanged(() => ConnectionStateProgressBarColor);
            }
        }

        /// <summary>
        /// Set false in demo mode and while connecting or after synchronisation, and set true again
        /// on low battery or when no serial is stored.
        /// </summary>
        public bool NotifyOnConnectionOrLowBatteryLevelIssues { get; set; }

        /// <summary>
        /// Returns false in demo mode or while the reconnection timer runs; true if no serial was
        /// ever stored; otherwise true when not every stored side is connecting or connected.
        /// </summary>
        public bool CanEnterGuidedConnect
        {
            get
            {
                if ( settingsService.DemoMode || connectionProgressMonitorTimer.Enabled )
                {
                    return false;
                }

                if ( NoSerialNumberExistForAnySideInSettingService )
                {
                    // If no pairing has ever been started, we can always call guided connect with any side available for connection
                    return true;
                }

                return !ConnectedOrConnectingForAllExistingSides;
            }
        }

        private bool NoSerialNumberExistForAnySideInSettingService => string.IsNullOrEmpty(settingsService.SerialRightSide) &&
                                                                      string.IsNullOrEmpty(settingsService.SerialLeftSide);

        /// <summary>
        /// With only a left serial stored, a connecting or synchronized left side makes this true;
        /// with both serials stored, both sides must be connecting or synchronized; the right-only
        /// case mirrors the left.
        /// </summary>
        public bool ConnectedOrConnectingForAllExistingSides
        {
            get
            {
                var leftSoundProcessorIsConnectedOrConnecting = IsStatusConnectingOrConnectedFor(Side.Left) &&
                                                                  SerialNumberExistsOnlyFor(Side.Left);

                var rightSoundProcessorIsConnectedOrConnecting = IsStatusConnectingOrConnectedFor(Side.Right) &&
                                                                 SerialNumberExistsOnlyFor(Side.Right);

                var bothSoundProcessorAreExpectedToBeAvailable = SerialNumberExistsOnlyFor(Side.Left,Side.Right) &&
                                                                 (IsStatusConnectingOrConnectedFor(Side.Left)) &&
                                                                 (IsStatusConnectingOrConnectedFor(Side.Right));

                return leftSoundProcessorIsConnectedOrConnecting || rightSoundProcessorIsConnectedOrConnecting ||
                       bothSoundProcessorAreExpectedToBeAvailable;
            }
        }

        /// <summary>
        /// Set by the view; SendNotificationRequest awaits it to animate an alert and skips it
        /// while it is null.
        /// </summary>
        public Func<Task> ShakeNotificationRequested { get; set; }

        /// <summary>
        /// Shows the popup built in OnConnectionStatus after a synchronisation that changed or
        /// found no programs.
        /// </summary>
        public bool IsProgramUdpChangeNotificationVisible
        {
            get => isProgramUdpChangeNotificationVisible;

            set
            {
                isProgramUdpChangeNotificationVisible = value;
                this.RaisePropertyChanged("IsProgramUdpChangeNotificationVisible");
            }
        }

        /// <summary>
        /// Passed straight through from device settings so layout can respect the screen's safe
        /// area.
        /// </summary>
        public int SafeAreaMargin => deviceSettings.SafeAreaMargin;

        #endregion

        #region Public methods

        /// <summary>
        /// Called each time the home view appears; it refreshes permissions, the program list,
        /// equalizer values and connection state because events may have been missed while another
        /// view was on top.
        /// </summary>
        public void HandleViewAppearing()
        {
            // Runs without awaiting; when permission is granted the continuation makes sure the
            // iOS location service exists, on whatever thread the continuation runs.
            RequestLocationPermissionIfNeededAsync().ContinueWith((task) =>
                                        {
                                            if (task.Result)
                                            {
                                                EnsureLocationServiceIsCreatedOnIosIfNeeded();
                                            }
                                        });

            if (settingsService.DemoMode)
            {
                NotifyOnConnectionOrLowBatteryLevelIssues = false;
            }

            // Set through the field, so no notification is raised here; UpdateConnectionProperties
            // below raises ShowConnectionStatus.
            showConnectionStatus = true;
            UpdateProgramSelectorWithRepositoryItems();

            RaisePropertyChanged(() => DemoModeEnabled);
            RaisePropertyChanged(() => BackgroundImage);
            RaisePropertyChanged(() => ProgramSelectionEnabled);
            RaisePropertyChanged(() => CanShowEqualizerView);
            RaisePropertyChanged(() => BassValue);
            RaisePropertyChanged(() => MidValue);
            RaisePropertyChanged(() => TrebleValue);
            UpdateConnectionProgressBarState();
            UpdateConnectionProperties();

            if (!settingsService.DemoMode)
            {
                // With no serial stored on either side, notifications are re-enabled and the view
                // is asked to shake its alert, nudging the user to pair.
                if ( string.IsNullOrEmpty(settingsService.SerialLeftSide) && string.IsNullOrEmpty(settingsService.SerialRightSide))
                {
                    NotifyOnConnectionOrLowBatteryLevelIssues = true;
                    SendNotificationRequest();
                }
            }

            // When nothing is connected and the grace timer is not running, the progress bar state
            // is recomputed again so it reflects the idle disconnected state.
            if (!connectionService.IsAnySoundProcessorConnected() && !connectionProgressMonitorTimer.Enabled)
            {
                UpdateConnectionProgressBarState();
            }
        }

        /// <summary>
        /// Detaches the sound processor state, foreground and firmware progress handlers and the
        /// two MessagingCenter subscriptions made in SubscribeToAndHandleApplicationMessages.
        /// </summary>
        public override void Clear()
        {
            connectionService.SoundProcessorStateChanged -= HandleSoundProcessorStateChanged;
            applicationActivityService.AppEnteredForeground -= HandleAppEnteredForeground;
            firmwareUpdateService.UpdateProgressChanged -= HandleRfuProgressChanged;
            MessagingCenter.Unsubscribe<ActivateLoggingMessage>(this, nameof(ActivateLoggingMessage));
            MessagingCenter.Unsubscribe<ActivateLoggingMenuMessage>(this, nameof(ActivateLoggingMenuMessage));
        }

        #endregion Public methods

        #region Commads
        /// <summary>
        /// Deletes the program with the given id; an unknown id leaves the repository untouched but
        /// still rebuilds the selector.
        /// </summary>
        public Command<string> DeleteProgramCommand => deleteProgramCommand ?? (deleteProgramCommand = new Command<string>
        (programId =>
           {
               Program currentProgram = programRepository.GetById(programId);
               if (currentProgram != null)
               {
                   // Deleting the active program first switches the device to its parent program
                   // so the device is never left on a program that no longer exists.
                   if (currentProgram.IsActive)
                   {
                       connectionService.ChangeProgram(currentProgram.ParentId);
                   }

                   // Any location linked to the program is removed with it so no location entry
                   // points to a deleted program.
                   var locationRepository = Mvx.IoCProvider.Resolve<ILocationRepository>();
                   var location = locationRepository.GetByProgramId(programId);

                   if ( location != null )
                   {
                       locationRepository.Delete(location);
                   }

                   string label = "Program Type Plus";
                   if( currentProgram.ProgramType == ProgramType.PlusStreaming )
                   {
                       label = "Program Type Plus Streaming";
                   }

                   // Counted before deletion, so the Count event sends one less; with three
                   // programs of this type, deleting one reports 2.
                   var numberOfProgramTypes = programRepository.Programs.Count(x => x.ProgramType == currentProgram.ProgramType);
                   Tracking.SendEvent("Program", "Delete", label,currentProgram.ProgramNumber);
                   Tracking.SendEvent("Program", "Count", label,numberOfProgramTypes-1);

                   // The selector is rebuilt after deletion so a removed active item does not stay
                   // selected.
                   programRepository.Delete(currentProgram);
                   UpdateProgramSelectorWithRepositoryItems();
               }
               else
               {
                   // Make sure the ProgramSelector List reflects whats in the repository, even if we didnt user selected to delete a program
                   // The Program selector should be kept in sync, but it seems it gets out of sync sometimes.
                   // And I cant find any other way to fix it except simply updating it using the repository everytime, if the program selector gets out of sync with the repository.
                   UpdateProgramSelectorWithRepositoryItems();
               }
           }));
        #endregion

        /// <summary>
        /// Publishes a message so subscribers refresh the firmware-update badge icons.
        /// </summary>
        public void SetupRfuBadgeIcons()
        {
            messenger.Publish(new UpdateRfuBadgeIconStatusActionMessage(this));
        }

        /// <summary>
        /// Each permission type is explained at most once: if it was asked before, returns false
        /// without prompting; otherwise shows the base prompt and records that it was asked,
        /// whatever the answer.
        /// </summary>
        protected override async Task<bool> OnShowPermission(PermissionType permission)
        {
            if (settingsService.HasAlreadyAskedToGrantPermission(permission))
            {
                return false;
            }

            var permissionGranted = await base.OnShowPermission(permission);
            settingsService.SetAlreadyAskedToGrantPermission(permission);

            return permissionGranted;
        }

        /// <summary>
        /// The badge service is updated before ApplicationBadgeCount and ApplicationBadgeText are
        /// raised so bindings read the new total.
        /// </summary>
        private void UpdateApplicationBadgeIcon()
        {
            RaisePropertyChanged(() => FirmwareUpdateAvailable);
            badgeService.UpdateBadgeNotification();
            RaisePropertyChanged(() => ApplicationBadgeCount);
            RaisePropertyChanged(() => ApplicationBadgeText);
        }

        /// <summary>
        /// Connection service events may arrive on a background thread, so the work runs on the
        /// main thread; failures are reported to exception tracking instead of escaping the async
        /// void handler.
        /// </summary>
        private async void HandleSoundProcessorStateChanged(object sender, SoundProcessorStateChangedEventArgs e)
        {
            try
            {
                if (AsyncDispatcher.IsOnMainThread)
                {
                    OnHandleSoundProcessorStateChanged();
                }
                else
                {
                    await AsyncDispatcher.ExecuteOnMainThreadAsync(async () =>
                    {
                        OnHandleSoundProcessorStateChanged();
                    }, true);
                }
            }
            catch (Exception exception)
            {
                var additionalInformation = new Dictionary<string, string>
                {
                    {"Task was not successful:", exception.Message ?? ""},
                    {"Where", "HomeViewModel: HandleSoundProcessorStateChanged"}
                };
                exceptionTrackingService.TrackException(exception,
                    additionalInformation,
                    ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(exception), "Exception.txt"));
            }

            void OnHandleSoundProcessorStateChanged()
            {
                // A fresh connection or a fitting mode request can change which programs exist and
                // which side is master, so the selector is rebuilt.
                if (e.State == SoundProcessorState.Connected || e.State == SoundProcessorState.FittingModeRequested)
                {
                    UpdateProgramSelectorWithRepositoryItems();
                    UpdateConnectionProperties();
                }

                // When the last processor disconnects, the grace timer starts so guided connect is
                // not offered while an automatic reconnect is still possible.
                if (e.State == SoundProcessorState.Disconnected)
                {
                    if (!connectionService.IsAnySoundProcessorConnected())
                    {
                        SetConnectionProgressTimerIfNeeded(true);
                        UpdateConnectionProgressBarState();
                    }
                }

                // The timer is stopped when a unilateral setup connects, or when a two-sided setup
                // connects and both sides are available; a single side of a pair connecting leaves
                // it running.
                if (e.State == SoundProcessorState.Connected && (connectionService.ConnectionMode == ConnectionMode.Unilateral ||
                    ((connectionService.ConnectionMode == ConnectionMode.Bimodal || connectionService.ConnectionMode == ConnectionMode.Synchronized)
                    && connectionService.Devices[Side.Left].Available
                    && connectionService.Devices[Side.Right].Available)))
                {
                    // This will cancel the guided reconnect prompt, which is start from
                    // HandleConnectionProgressTimerElapsed, in the case that the sound processors are connected.
                    SetConnectionProgressTimerIfNeeded(false);
                }

                // Recomputed for every state, including ones not handled above, so colour and
                // visibility always follow the latest status.
                UpdateConnectionProgressBarState();
            }
        }

        /// <summary>
        /// Mix-in mode can change which programs are relevant, so the selector is rebuilt on the
        /// main thread; the dispatch is not awaited.
        /// </summary>
        private void HandleMixedInModeChanged(object sender, EventArgs e)
        {
            void InvokeOnMixInModeChanged()
            {
                UpdateProgramSelectorWithRepositoryItems();
            }

            if (AsyncDispatcher.IsOnMainThread)
            {
                InvokeOnMixInModeChanged();
            }
            else
            {
                AsyncDispatcher.ExecuteOnMainThreadAsync(InvokeOnMixInModeChanged, true);
            }
        }

        [SuppressMessage("Async Void Method", "RCS1046: Asynchronous method name should end with 'Async'.", Justification = "Event handlers are async void.")]
        private async void HandleAppEnteredForeground(object sender, EventArgs e)
        {
            try
            {
                SendProgramSelectorProgramsToWatch();

                if (Device.RuntimePlatform == "iOS")
                {
                    UpdateApplicationBadgeIcon();
                }
            }
            catch (Exception exception)
            {
                var additionalInformation = new Dictionary<string, string>
                {
                    {"Task was not successful:", exception.Message ?? ""},
                    {"Where", "HomeViewModel: HandleAppEnteredForeground"}
                };
                exceptionTrackingService.TrackException(exception,
                    additionalInformation,
                    ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(exception), "Exception.txt"));
            }
        }

        /// <summary>
        /// Detaches the collection handler so repository changes made during synchronisation do not
        /// update the selector one item at a time.
        /// </summary>
        private void HandleRepositorySynchronizationStarted(object sender, EventArgs e)
        {
            programRepository.DataSource.CollectionChanged -= HandleProgramCollectionChange;
        }

        private void HandleRepositorySynchronizationEnded(object sender, EventArgs e)
        {
            // Removing before adding guarantees a single subscription even if the started event
            // was missed, then one full rebuild replaces the skipped per-item updates.
            void HandleRepositorySynchronizationEnded()
            {
                programRepository.DataSource.CollectionChanged -= HandleProgramCollectionChange;
                programRepository.DataSource.CollectionChanged += HandleProgramCollectionChange;

                UpdateProgramSelectorWithRepositoryItems();
                RaiseConnectionRelatedPropertiesChanged();
            }

            if (AsyncDispatcher.IsOnMainThread)
            {
                HandleRepositorySynchronizationEnded();
            }
            else
            {
                AsyncDispatcher.ExecuteOnMainThreadAsync(HandleRepositorySynchronizationEnded, true);
            }
        }

        private void HandleConnectionModeChanged(object sender, EventArgs e)
        {
            UpdateProgramSelectorWithRepositoryItems();
        }

        /// <summary>
        /// Handles each connection progress message on the main thread (subscribed with
        /// SubscribeOnMainThread), updating flags, progress bar, selector items and popups.
        /// </summary>
        private void OnConnectionStatus(ConnectStatusMessage message)
        {
            var sideToPresent = GetSideToPresent();

            // After synchronisation the fitting mode reminder is cleared, the background is
            // refreshed, notifications are paused and the watch gets the new program list.
            if (message.Status == ConnectionProgressStatus.Synchronized)
            {
                settingsService.ShouldIndicateSoundProcessorIsInFittingMode = false;
                RaisePropertyChanged(() => BackgroundImage);
                NotifyOnConnectionOrLowBatteryLevelIssues = false;
                SendProgramSelectorProgramsToWatch();
            }
            else
            {
                if (message.Status == ConnectionProgressStatus.ConnectingSoundProcessor)
                {
                    settingsService.ShouldIndicateSoundProcessorIsInFittingMode = false;
                }
                // Notifications are suppressed while a processor is connecting and re-enabled for
                // every other non-synchronized status.
                NotifyOnConnectionOrLowBatteryLevelIssues = (message.Status != ConnectionProgressStatus.ConnectingSoundProcessor);
            }

            UpdateConnectionProgressBarState();

            // Copies each program's Enabled flag from the repository into its selector item; for
            // single-side messages the selection follows the master side device's program, while
            // Both leaves selection as it is.
            foreach (var programItem in ProgramSelector.ProgramItems)
            {
                var program = programRepository.Programs.FirstOrDefault(p => p.Id == programItem.Id);
                if (program != null)
                {
                    programItem.Enabled = program.Enabled;
                }

                if (message.Side != Side.Both)
                {
                    programItem.Selected = programItem.Id == connectionService.Devices[sideToPresent].ProgramId;
                }
            }

            SideAvailabilityChanged?.Invoke(this, EventArgs.Empty);
            RaiseConnectionRelatedPropertiesChanged();

            // Both this status and NoUdpProgramsAvailable show the same popup text; they differ in
            // the tracking label.
            if (message.Status == ConnectionProgressStatus.SynchronisedDifferentConnectedSoundProcessors)
            {
                UdpPopupMessageText = DifferentConnectedSoundProcessorsText + Environment.NewLine + MissingProgramsText;
                IsProgramUdpChangeNotificationVisible = true;
                Tracking.SendEvent("Device Status", "Refit", "Synchronization Performed");
            }

            if (message.Status == ConnectionProgressStatus.NoUdpProgramsAvailable)
            {
                UdpPopupMessageText = DifferentConnectedSoundProcessorsText + Environment.NewLine + MissingProgramsText;
                IsProgramUdpChangeNotificationVisible = true;
                Tracking.SendEvent("Device Status", "Refit", "Synchronization Performed With No Program Changed");
            }
        }

        /// <summary>
        /// Raises notifications for the images, warnings, volumes and equalizer text that depend on
        /// connection and device state, then the connection properties.
        /// </summary>
        private void RaiseConnectionRelatedPropertiesChanged()
        {
            RaisePropertyChanged(() => UnilateralImageIcon);
            RaisePropertyChanged(() => ConnectionStatusLeftImage);
            RaisePropertyChanged(() => ConnectionStatusRightImage);
            RaisePropertyChanged(() => BatteryStatusRightImage);
            RaisePropertyChanged(() => RightBatteryLowWarning);
            RaisePropertyChanged(() => LeftBatteryLowWarning);
            RaisePropertyChanged(() => BatteryStatusLeftImage);
            RaisePropertyChanged(() => ConnectionStatusUnilateralImage);
            RaisePropertyChanged(() => BatteryUnilateralLowWarning);
            RaisePropertyChanged(() => UnilateralBatteryImage);
            RaisePropertyChanged(() => ActiveProgramIcon);
            RaisePropertyChanged(() => ActiveProgramIconSoundProcessorInfo);
            RaisePropertyChanged(() => VolumeLevelRight);
            RaisePropertyChanged(() => VolumeLevelLeft);
            RaisePropertyChanged(() => VolumeLevelUniLateral);
            RaisePropertyChanged(() => StreamingVolumeLevelRight);
            RaisePropertyChanged(() => StreamingVolumeLevelLeft);
            RaisePropertyChanged(() => StreamingVolumeLevelUniLateral);
            RaisePropertyChanged(() => TrebleBassMidValue);
            RaisePropertyChanged(() => ProgramSelectionEnabled);
            RaisePropertyChanged(() => CanShowEqualizerView);
            UpdateConnectionProperties();
        }

        /// <summary>
        /// The background image is refreshed for every device update because the active program may
        /// have changed; states other than the ones below are otherwise ignored.
        /// </summary>
        private void OnDeviceUpdate(DeviceUpdateMessage message)
        {
            RaisePropertyChanged(() => BackgroundImage);
            switch (message.Status)
            {
                // InitializationCompleted shares the ActiveProgramChanged branch, but the selector
                // is rebuilt only for an actual program change.
                case DeviceUpdateState.InitializationCompleted:
                case DeviceUpdateState.ActiveProgramChanged:
                    if (message.Status == DeviceUpdateState.ActiveProgramChanged)
                    {
                        if (AsyncDispatcher.IsOnMainThread)
                        {
                            UpdateProgramSelectorWithRepositoryItems();
                        }
                        else
                        {
                            AsyncDispatcher.ExecuteOnMainThreadAsync(UpdateProgramSelectorWithRepositoryItems, true);
                        }
                    }
                    VolumeLevelChanged?.Invoke(this, message.Side);
                    // The streaming level event is raised only when the selected program supports
                    // streaming volume.
                    if (ActiveProgram is { SupportsStreamingVolume: true })
                    {
                        StreamingLevelChanged?.Invoke(this, message.Side);
                    }
                    DeviceUpdated?.Invoke(this, null);

                    RaisePropertyChanged(() => VolumeLevelRight);
                    RaisePropertyChanged(() => VolumeLevelLeft);
                    RaisePropertyChanged(() => VolumeLevelUniLateral);
                    RaisePropertyChanged(() => StreamingVolumeLevelRight);
                    RaisePropertyChanged(() => StreamingVolumeLevelLeft);
                    RaisePropertyChanged(() => StreamingVolumeLevelUniLateral);
                    RaisePropertyChanged(() => ActiveProgramIcon);
                    RaisePropertyChanged(() => ActiveProgramIconSoundProcessorInfo);
                    RaisePropertyChanged(() => ProgramSelectionEnabled);
                    RaisePropertyChanged(() => CanShowEqualizerView);
                    break;
                case DeviceUpdateState.VolumeChanged:
                    VolumeLevelChanged?.Invoke(this, message.Side);
                    RaisePropertyChanged(() => VolumeLevelRight);
                    RaisePropertyChanged(() => VolumeLevelLeft);
                    RaisePropertyChanged(() => VolumeLevelUniLateral);
                    RaisePropertyChanged(() => StreamingVolumeLevelRight);
                    RaisePropertyChanged(() => StreamingVolumeLevelLeft);
                    RaisePropertyChanged(() => StreamingVolumeLevelUniLateral);
                    UpdateConnectionProperties();
                    break;
                case DeviceUpdateState.StreamingChanged:
                    StreamingLevelChanged?.Invoke(this, message.Side);
                    RaisePropertyChanged(() => VolumeLevelRight);
                    RaisePropertyChanged(() => VolumeLevelLeft);
                    RaisePropertyChanged(() => VolumeLevelUniLateral);
                    RaisePropertyChanged(() => StreamingVolumeLevelRight);
                    RaisePropertyChanged(() => StreamingVolumeLevelLeft);
                    RaisePropertyChanged(() => StreamingVolumeLevelUniLateral);
                    UpdateConnectionProperties();
                    break;
                 // Battery changes are checked per side; see HandleBatteryLevelChangedOnSide.
                 case DeviceUpdateState.BatteryLevelChanged:
                    HandleBatteryLevelChangedOnSide(message.Side);
                    break;
            }
        }

        /// <summary>
        /// Raises a notification only when the device on that side is available and its battery is
        /// Low; other levels leave notification state unchanged.
        /// </summary>
        private async void HandleBatteryLevelChangedOnSide(Side side)
        {
            var deviceOnSide = connectionService.Devices[side];
            if (deviceOnSide.Available && deviceOnSide.BatteryLevel == Core.BatteryLevel.Low)
            {
                NotifyOnConnectionOrLowBatteryLevelIssues = true;
                UpdateConnectionProperties();
                
                await SendNotificationRequest();
            }
        }

        /// <summary>
        /// The master side decides which side's programs are listed and which device's program id
        /// counts as active.
        /// </summary>
        private Side GetSideToPresent()
        {
            return connectionService.GetMasterSide();
        }

        /// <summary>
        /// Shifts and scales a raw equalizer level for display: -6 becomes 0, 0 becomes 60 and 4
        /// becomes 100.
        /// </summary>
        private static int ConvertToDisplayValue(int value)
        {
            return (value + 6) * 10;
        }

        /// <summary>
        /// Derives the progress bar colour, visibility and the connecting flag from the connection
        /// service, then raises the dependent properties.
        /// </summary>
        private void UpdateConnectionProgressBarState()
        {
            ConnectionProgressStatus currentConnectionState = connectionService.CurrentConnectionStatus;

            SoundProcessorConnectionInProgress = currentConnectionState == ConnectionProgressStatus.ConnectingSoundProcessor;
            // Colour priority: connecting gives green, else a guided-connect opportunity gives
            // dark red, else orange.
            if (currentConnectionState == ConnectionProgressStatus.ConnectingSoundProcessor)
            {
                ConnectionStateProgressBarColor = CONNECTION_STATE_PROGRESS_BAR_CONNECTING_COLOR;
            }
            else if (CanEnterGuidedConnect)
            {
                ConnectionStateProgressBarColor = CONNECTION_STATE_PROGRESS_BAR_FAILED_TO_CONNECT_TO_SP_COLOR;
            }
            else
            {
                ConnectionStateProgressBarColor = CONNECTION_STATE_PROGRESS_BAR_DEFAULT_COLOR;
            }

            // The bar is shown while the status is not Synchronized and the connection service
            // reports connectivity issues.
            ShowConnectionStateProgressBar = currentConnectionState != ConnectionProgressStatus.Synchronized && connectionService.AnyConnectivityIssues();
            RaisePropertyChanged(() => CanEnterGuidedConnect);
            RaisePropertyChanged(() => DeviceStatusText);
            RaisePropertyChanged(() => SoundProcessorConnectionInProgress);
            RaisePropertyChanged(() => CanShowEqualizerView);
        }

        /// <summary>
        /// Passing true starts the timer unless it is already running, so a running grace period is
        /// not restarted; passing false detaches the handler and stops it.
        /// </summary>
        private void SetConnectionProgressTimerIfNeeded(bool enabled)
        {
            if (enabled && !connectionProgressMonitorTimer.Enabled)
            {
                // Removing before adding keeps exactly one Elapsed subscription however often the
                // timer is restarted.
                connectionProgressMonitorTimer.Elapsed -= HandleConnectionProgressTimerElapsed;
                connectionProgressMonitorTimer.Elapsed += HandleConnectionProgressTimerElapsed;
                connectionProgressMonitorTimer.Start();
            }
            else if (!enabled)
            {
                connectionProgressMonitorTimer.Elapsed -= HandleConnectionProgressTimerElapsed;
                connectionProgressMonitorTimer.Stop();
            }
        }

        [SuppressMessage("Async Void Method", "RCS1046: Asynchronous method name should end with 'Async'.", Justification = "Event handlers are async void.")]
        private async void HandleConnectionProgressTimerElapsed(object sender, ElapsedEventArgs e)
        {
            SetConnectionProgressTimerIfNeeded(false);
            if (settingsService.DemoMode)
            {
                SoundProcessorConnectionInProgress = false;
            }

            // If guided connect is now possible the connecting state is cleared, the bar turns to
            // its guided-connect colour and the view is asked to shake its notification.
            if (CanEnterGuidedConnect)
            {
                SoundProcessorConnectionInProgress = false;
                UpdateConnectionProgressBarState();
                // The restart prompt is shown on the main thread, and the flag is checked again
                // there because a connection may have cleared it in the meantime.
                if (settingsService.ShouldIndicateSoundProcessorIsInFittingMode)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        //Check if we should to this becuase it is possible that user already got sound processors in fitting mode out off sound processors and connected to us. 
                        if (settingsService.ShouldIndicateSoundProcessorIsInFittingMode)
                        {
                            await AlertHelper.GetRestartSoundProcessorsMessage(TextSource, DisplayAlert);
                            settingsService.ShouldIndicateSoundProcessorIsInFittingMode = false;
                            // After the user acknowledges the restart message, the flag is cleared
                            // and a new connection attempt is started.
                            await connectionService.Connect(true);
                        }
                    });
                }

                await SendNotificationRequest();
            }

            await RaisePropertyChanged(() => CanEnterGuidedConnect);
            await RaisePropertyChanged(() => DeviceStatusText);
        }

        /// <summary>
        /// Awaits the view's shake animation if one is registered; otherwise does nothing.
        /// </summary>
        private async Task SendNotificationRequest()
        {
            if (ShakeNotificationRequested != null)
            {
                await ShakeNotificationRequested.Invoke();
            }
        }

        /// <summary>
        /// Firmware update progress can change whether an update is pending, so the badge text is
        /// re-evaluated.
        /// </summary>
        private void HandleRfuProgressChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => ApplicationBadgeText);
        }

        /// <summary>
        /// Publishes environment, build, OS and push token presence to the logging view; the tokens
        /// themselves are not included, only whether they exist.
        /// </summary>
        private async Task LogApplicationInformation()
        {
            string pendingPushToken = await settingsService.GetPendingSecurePushToken();
            string registeredPushToken = await settingsService.GetRegisteredSecurePushToken();

            messenger.Publish(new LoggingStatusMessage(this, Core.Enumerations.LoggingType.Information, Side.Both, INFO_LOGGING_CATEGORY,
                new Dictionary<string, string>()
                {
                    {"Environment" ,environmentConfigurationService.CurrentEnvironment.ToString()},
                    {"App build number" , AppInfo.BuildString},
                    {"OS version" , DeviceInfo.VersionString},
                    {"Pending push token exists", (!string.IsNullOrEmpty(pendingPushToken)).ToString()},
                    {"Registered push token exists", (!string.IsNullOrEmpty(registeredPushToken)).ToString()},
                    {"Where", "HomeViewModel: LogApplicationInformation"}
                }));

            // In demo mode the loop exits on its first pass, so no firmware version is logged;
            // otherwise each available side logs its version.
            foreach (Side side in new[] { Side.Left, Side.Right })
            {
                if ( settingsService.DemoMode )
                {
                    break;
                }
                IConnectionDevice device = connectionService.Devices[side];
                if (device is { Available: true })
                {
                    messenger.Publish(new LoggingStatusMessage(this, Core.Enumerations.LoggingType.Information, side, FW_LOGGING_CATEGORY,
                        new Dictionary<string, string>()
                        {
                            { "HearingTracker FW Version:" ,$"For {side}: {device.FirmwareVersion}" },
                            {"Where", "HomeViewModel: LogApplicationInformation"}
                        }));
                }
            }
        }

        private bool IsNotInBasicMode()
        {
            return true;
        }

        /// <summary>
        /// Returns false when maps are disabled or the platform is not iOS; on iOS the when-in-use
        /// permission is requested first and the always permission is requested only if that was
        /// granted, the second result being returned.
        /// </summary>
        private async Task<bool> RequestLocationPermissionIfNeededAsync()
        {
            var arePermissionsRequired = featureConfiguration.MapsIsEnabled;

            if (!arePermissionsRequired)
            {
                return false;
            }

            // Permissions will only be requested if necessary for IOS. Android is currently not required.
            if (deviceSettings.Platform == Core.Enumerations.PlatformType.iOS)
            {
                var permissionGranted = await permissionService.RequestLocationPermissionsWhenInUseIfNeeded(OnShowPermission, OnPermissionRefused);

                if (permissionGranted)
                {
                    return await permissionService.RequestLocationPermissionsAlwaysIfNeeded(OnShowPermission, OnPermissionRefused);
                }

                return permissionGranted;
            }

            return false;
        }

        private void EnsureLocationServiceIsCreatedOnIosIfNeeded()
        {
            // Ensure LocationService singleton is created from startup in IOS
            if (deviceSettings.Platform != Core.Enumerations.PlatformType.iOS)
            {
                return;
             
            }
            // TryResolve forces the registered location manager to be created; if none is
            // registered the accuracy is null and the log shows an empty value.
            Mvx.IoCProvider.TryResolve<ILocationManagerService>(out var locationManagerService);
            var accuracy = locationManagerService?.CurrentAccuracy;
            Log.Logger.Debug($"Current location Accuracy :{accuracy}");
        }

        /// <summary>
        /// Messenger subscriptions deliver on the main thread and their tokens are stored; the two
        /// MessagingCenter subscriptions are removed again in Clear.
        /// </summary>
        private void SubscribeToAndHandleApplicationMessages()
        {
            subscriptionTokens.Add(messenger.SubscribeOnMainThread<DemoModeStatusMessage>(msg => { RaisePropertyChanged(nameof(DemoModeEnabled)); }));
            subscriptionTokens.Add(messenger.SubscribeOnMainThread<ConnectStatusMessage>(OnConnectionStatus));
            subscriptionTokens.Add(messenger.SubscribeOnMainThread<DeviceUpdateMessage>(OnDeviceUpdate));

            MessagingCenter.Subscribe<ActivateLoggingMessage>(this, nameof(ActivateLoggingMessage),
                async (message) =>
                {
                    // isLoggingEnabled is set before toggling because the IsLoggingViewShown
                    // setter ignores changes while logging is disabled.
                    LoggingTitle = LOGGING_VIEW_DEFAULT_VALUE;
                    isLoggingEnabled = true;
                    IsLoggingViewShown = !IsLoggingViewShown;
                    if (IsLoggingViewShown)
                    {
                        // Application information is published each time the logging view is
                        // opened; the returned task is not awaited.
                        LogApplicationInformation();
                    }
                });

            // Once this message arrives, SetLogLevel starts accepting changes.
            MessagingCenter.Subscribe<ActivateLoggingMenuMessage>(this, nameof(ActivateLoggingMenuMessage),
                (message) => { isLoggingMenuEnabled = true; });
        }

        /// <summary>
        /// Calls to this method are removed by the compiler unless the DEBUG symbol is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void EnableLoggingMenuInDebug()
        {
            MessagingCenter.Send(new ActivateLoggingMenuMessage(), nameof(ActivateLoggingMenuMessage));
        }

        /// <summary>
        /// Connecting and Synchronized both count; Both or any other side value throws.
        /// </summary>
        private bool IsStatusConnectingOrConnectedFor(Side side)
        {
            switch (side)
            {
                case Side.Right:
                    var rightSideStatus = connectionService.CurrentConnectionStatusRight;
                    return rightSideStatus == ConnectionProgressStatus.ConnectingSoundProcessor ||
                           rightSideStatus == ConnectionProgressStatus.Synchronized;
                case Side.Left:
                    var leftSideStatus = connectionService.CurrentConnectionStatusLeft;
                    return leftSideStatus == ConnectionProgressStatus.Synchronized ||
                           leftSideStatus == ConnectionProgressStatus.ConnectingSoundProcessor;
                default:
                    throw new ArgumentOutOfRangeException($"Unexpected side: {side}");
            }
        }

        private bool SerialNumberExistsOnlyFor(Side side, Side? secondSide = null)
        {
            // 'Both' indicates an bilateral pairing/program change/refit, so both sound processors are expected to exist
            if ( secondSide != null)
            {
                return (!string.IsNullOrEmpty(settingsService.SerialRightSide) &&
                        !string.IsNullOrEmpty(settingsService.SerialLeftSide));
            }

            // Without a second side, true when the given side has a serial and the other does not;
            // for example left serial set and right empty gives true for Left and false for Right.
            switch (side)
            {
                case Side.Right:
                    return !string.IsNullOrEmpty(settingsService.SerialRightSide) &&
                           string.IsNullOrEmpty(settingsService.SerialLeftSide);
                case Side.Left:
                    return !string.IsNullOrEmpty(settingsService.SerialLeftSide) &&
                           string.IsNullOrEmpty(settingsService.SerialRightSide);
                default:
                    throw new ArgumentOutOfRangeException($"Unexpected side: {side}");
            }
        }

        #region AppLogging and registrering
        private bool loggingDataIsVisible;
        private bool isLoggingViewShown;
        private bool isLoggingEnabled;
        private bool isLoggingMenuEnabled;
        private string loggingTitle = LOGGING_VIEW_DEFAULT_VALUE;
        private ObservableCollection<LoggingDataRow> loggingData;
        private readonly IEnvironmentConfigurationService environmentConfigurationService;

        /// <summary>
        /// The private setter is a no-op until isLoggingEnabled is true, so the view cannot be
        /// shown before an activation message.
        /// </summary>
        public bool IsLoggingViewShown
        {
            get => isLoggingViewShown;

            private set
            {
                if (isLoggingEnabled)
                {
                    isLoggingViewShown = value;
                    RaisePropertyChanged(() => IsLoggingViewShown);
                }
            }
        }

        public string LoggingTitle
        {
            get => loggingTitle;

            private set
            {
                loggingTitle = value;
                RaisePropertyChanged(() => LoggingTitle);
            }
        }

        /// <summary>
        /// The setter raises no notification, so replacing the collection is not seen by bindings;
        /// rows should be changed in place.
        /// </summary>
        public ObservableCollection<LoggingDataRow> LoggingData
        {
            get => loggingData;
            set => loggingData = value;
        }

        /// <summary>
        /// An unset preference counts as Information, so one of the three level flags is true for
        /// an empty setting.
        /// </summary>
        public bool InformationLogLevelIsEnabled => settingsService.PreferredRunTimeLogLevel == "Information" || string.IsNullOrEmpty(settingsService.PreferredRunTimeLogLevel);

        public bool VerboseLogLevelIsEnabled => settingsService.PreferredRunTimeLogLevel == "Verbose";

        public bool DebugLogLevelIsEnabled => settingsService.PreferredRunTimeLogLevel == "Debug";

        public bool NonProductionWaterMarkIsVisible => environmentConfigurationService.LoggingEnabled;

        public string NonProductionWatermarkText => "FOR INTERNAL USE ONLY" + Environment.NewLine +
                                                    "Environment: " + environmentConfigurationService.CurrentEnvironment + Environment.NewLine +
                                                    "Version: " + featureConfiguration.GetCurrentRegionVersion();

        public bool DevIsCurrentEnvironment => environmentConfigurationService.CurrentEnvironment == Core.Constants.Environment.Development;

        public bool SitIsCurrentEnvironment => environmentConfigurationService.CurrentEnvironment == Core.Constants.Environment.Staging;

        public bool UatIsCurrentEnvironment => environmentConfigurationService.CurrentEnvironment == Core.Constants.Environment.UserAcceptanceTesting;

        public bool ProdWithLoggingIsCurrentEnvironment => environmentConfigurationService.CurrentEnvironment == Core.Constants.Environment.ProductionLogging;

        /// <summary>
        /// The setter appends rather than replaces: each value is added on a new line after the
        /// previous text, so a first assignment of "A" yields a newline followed by "A".
        /// </summary>
        public string AnalyticsStatusMessage
        {
            get => analyticsStatusMessage;
            set
            {
                analyticsStatusMessage = analyticsStatusMessage + Environment.NewLine + value;
                RaisePropertyChanged(() => AnalyticsStatusMessage);
            }
        }

        private ICommand showTestAppView;
        public ICommand ShowTestAppView => showTestAppView = showTestAppView ?? new Command(async() =>
        {
            await NavigateTo(NavigationRoute.TestAppView,false, true);
        });

        private ICommand exportLogsCommand;
        /// <summary>
        /// Shares every Log-*.txt file from the documents folder, newest first, in one share
        /// request; failures of the share sheet are sent to exception tracking.
        /// </summary>
        public ICommand ExportLogsCommand => exportLogsCommand = exportLogsCommand ?? new Command(async () =>
        {
            var directory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)));

            var exportFiles = directory.GetFiles("Log-*.txt").OrderByDescending(f => f.LastWriteTime)
            .Select(x => new ShareFile(x.FullName));

            try
            {
                await Share.RequestAsync(new ShareMultipleFilesRequest
                {
                    Files = exportFiles.ToList()
                });
            }
            catch (Exception ex)
            {
                var additionalInformation = new Dictionary<string, string>
                {
                {"Failed to extract log files:" , ex.Message ?? ""},
                {"Where", "HomeViewModel: ExportLogsCommand"}
                };
                exceptionTrackingService.TrackException(ex,
                    additionalInformation,
                ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(ex), "Exception.txt"));
            }

        });

        private ICommand clearLogsCommand;
        /// <summary>
        /// Clears the rows shown in the logging view and deletes every Log-*.txt file except the
        /// most recently written one; with three log files, two are deleted.
        /// </summary>
        public ICommand ClearLogsCommand => clearLogsCommand = clearLogsCommand ?? new Command(async () =>
        {
            LoggingData.Clear();

            var directory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)));
            var filesToDelete = directory.GetFiles("Log-*.txt").OrderByDescending(f => f.LastWriteTime)
                .Select(x => new ShareFile(x.FullName)).Skip(1);

            foreach (var file in filesToDelete)
            {
                File.Delete(file.FullPath);
            }
        });

        /// <summary>
        /// Ignored until the logging menu has been enabled; otherwise stores the chosen level and
        /// applies it at runtime.
        /// </summary>
        public void SetLogLevel(string value)
        {
            if (!isLoggingMenuEnabled) return;
            Log.Logger.Information("HomeViewModel.SetLogLevel: Old:" + settingsService.PreferredRunTimeLogLevel);

            // The checks run in order, so text containing both "Verbose" and "Debug" maps to
            // Verbose; null or unrecognised text keeps the current level.
            settingsService.PreferredRunTimeLogLevel = value switch
            {
                { } x when x.Contains("Verbose") => "Verbose",
                { } x when x.Contains("Information") => "Information",
                { } x when x.Contains("Debug") => "Debug",
                _ => settingsService.PreferredRunTimeLogLevel
            };

            DependencyService.Get<IAppSettings>().SetRuntimeLogLevel();

            Log.Logger.Information("HomeViewModel.SetLogLevel: New:" + settingsService.PreferredRunTimeLogLevel);
        }


        #endregion

        #region Deprecated part of refactored code??
        public ProgramSelector ProgramSelector { get; }

        public string DefaultCenterButtonBackgroundImage => "sp_program_1_wht";

        /// <summary>
        /// Shows the selected item's icon, or the inverted default program icon when nothing is
        /// selected.
        /// </summary>
        public string ActiveProgramIcon
        {
            get
            {
                var activeProgramItem =
                    ProgramSelector.ProgramItems.FirstOrDefault(item => item.Selected);

                return activeProgramItem != null
                    ? activeProgramItem.IconPath
                    : IconHelper.GetInvertedIconPath(DefaultCenterButtonBackgroundImage);
            }
        }

        /// <summary>
        /// Uses the sound processor info variant of the selected item's icon; with no selection it
        /// falls back to the default image name without inversion.
        /// </summary>
        public string ActiveProgramIconSoundProcessorInfo
        {
            get
            {
                var activeProgramItem =
                    ProgramSelector.ProgramItems.FirstOrDefault(item => item.Selected);

                return activeProgramItem != null
                    ? IconHelper.GetSoundProcessorInfoIcon(activeProgramItem.IconPath)
                    : DefaultCenterButtonBackgroundImage;
            }
        }

        /// <summary>
        /// The first selected item in the selector; UpdateProgramSelectorSelectedProgram keeps at
        /// most one item selected.
        /// </summary>
        public ProgramItem ActiveProgram => ProgramSelector.ProgramItems.FirstOrDefault(item => item.Selected);

        /// <summary>
        /// Dual equalizer setups show "bass/treble", others "bass/mid/treble"; for example bass 2,
        /// mid 0 and treble -1 give "2/0/-1".
        /// </summary>
        public string TrebleBassMidValue
        {
            get
            {
                if (featureConfiguration.RequiresDualEqualizers)
                {
                    return $"{GetActiveProgramBassLevel()}/{GetActiveProgramTrebleLevel()}";
                }
                return $"{GetActiveProgramBassLevel()}/{GetActiveProgramMidLevel()}/{GetActiveProgramTrebleLevel()}";
            }
        }

        public int BassValue => ConvertToDisplayValue(GetActiveProgramBassLevel());

        public int MidValue => ConvertToDisplayValue(GetActiveProgramMidLevel());

        public int TrebleValue => ConvertToDisplayValue(GetActiveProgramTrebleLevel());

        public string ConnectionStatusLeftImage => connectionService.Devices[Side.Left].Available ? "bluetooth_connected_wht" : "bluetooth_disconnected";

        public string ConnectionStatusRightImage => connectionService.Devices[Side.Right].Available ? "bluetooth_connected_wht" : "bluetooth_disconnected";

        /// <summary>
        /// An unavailable side shows the low battery image regardless of its last reported level.
        /// </summary>
        public string BatteryStatusRightImage => connectionService.Devices[Side.Right].Available ? GetImageForBatteryLevel(connectionService.Devices[Side.Right].BatteryLevel) : "battery_low_wht";

        public bool RightBatteryLowWarning => connectionService.Devices[Side.Right].BatteryLevel == Core.BatteryLevel.Low;

        public bool LeftBatteryLowWarning => connectionService.Devices[Side.Left].BatteryLevel == Core.BatteryLevel.Low;

        public string BatteryStatusLeftImage => connectionService.Devices[Side.Left].Available ? GetImageForBatteryLevel(connectionService.Devices[Side.Left].BatteryLevel) : "battery_low_wht";

        /// <summary>
        /// Connected when either side is available.
        /// </summary>
        public string ConnectionStatusUnilateralImage => connectionService.Devices[Side.Left].Available | connectionService.Devices[Side.Right].Available ? "bluetooth_connected_wht" : "bluetooth_disconnected";

        public bool BatteryUnilateralLowWarning => connectionService.Devices[Side.Left].BatteryLevel == Core.BatteryLevel.Low || connectionService.Devices[Side.Right].BatteryLevel == Core.BatteryLevel.Low;

        /// <summary>
        /// Prefers the left device's battery, falls back to the right, and shows the low image when
        /// neither side is available.
        /// </summary>
        public string UnilateralBatteryImage => connectionService.Devices[Side.Left].Available ? GetImageForBatteryLevel(connectionService.Devices[Side.Left].BatteryLevel) : connectionService.Devices[Side.Right].Available ? GetImageForBatteryLevel(connectionService.Devices[Side.Right].BatteryLevel) : "battery_low_wht";

        public bool ProgramSelectionEnabled => connectionService.IsAnySoundProcessorConnected();

        /// <summary>
        /// True when any listed program was built with a parent id, see GetProgramItem.
        /// </summary>
        public bool AnyProgramPlusAvailable => ProgramSelector.ProgramItems.Any(program => program.IsOriginal == false);

        public string RemoveUdpProgramText => TextSource.GetText("GUI.Udp.Delete.Title");

        public string YesButtonText => TextSource.GetText("GUI.Generic.Yes");

        public string CancelButtonText => TextSource.GetText("GUI.Generic.Cancel");

        /// <summary>
        /// Full rebuild: clears the selector, re-adds each repository program through the side
        /// filters, then selects the master side device's program, falling back to the repository
        /// program flagged active when the device reports no id.
        /// </summary>
        private void UpdateProgramSelectorWithRepositoryItems()
        {
            ProgramSelector.RemoveAllProgramItems();

            foreach (var program in programRepository.Programs)
            {
                AddProgramToProgramSelector(program);
            }

            var sideToPresent = GetSideToPresent();
            var activeProgramId = connectionService.Devices[sideToPresent].ProgramId;

            if (string.IsNullOrEmpty(activeProgramId))
            {
                var activeProgram = programRepository.Programs.FirstOrDefault(program => program.IsActive);
                if (activeProgram != null)
                {
                    activeProgramId = activeProgram.Id;
                }
            }
            UpdateProgramSelectorSelectedProgram(activeProgramId);
            // Refresh and the watch update run after selection so both see the final selected
            // item.
            ProgramSelector.RefreshProgramItems();
            SendProgramSelectorProgramsToWatch();

            // Equalizer display values depend on the selected program and are raised after every
            // rebuild.
            RaisePropertyChanged(() => BassValue);
            RaisePropertyChanged(() => MidValue);
            RaisePropertyChanged(() => TrebleValue);
        }

        /// <summary>
        /// Any level not listed falls back to the low image.
        /// </summary>
        private string GetImageForBatteryLevel(Core.BatteryLevel level)
        {
            switch (level)
            {
                case Core.BatteryLevel.Full:
                    return "battery_full_wht";
                case Core.BatteryLevel.Mid:
                    return "battery_mid_wht";
                case Core.BatteryLevel.Low:
                    return "battery_low_wht";
            }

            return "battery_low_wht";
        }

        /// <summary>
        /// Moves to the main thread before updating the selection; the local function below is
        /// declared after its use, which C# allows.
        /// </summary>
        private async void HandleActiveProgramChanged(object sender, ProgramChangedEventArgs e)
        {
            if (AsyncDispatcher.IsOnMainThread)
            {
                InvokeOnHandleActiveProgramChanged();
            }
            else
            {
                await AsyncDispatcher.ExecuteOnMainThreadAsync(InvokeOnHandleActiveProgramChanged, true);
            }
                
            void InvokeOnHandleActiveProgramChanged()
            {
                // An id not present in the selector leaves the current selection unchanged.
                UpdateProgramSelectorSelectedProgram(e.Id);
                RaisePropertyChanged(() => ProgramSelectionEnabled);
                RaisePropertyChanged(() => BassValue);
                RaisePropertyChanged(() => MidValue);
                RaisePropertyChanged(() => TrebleValue);
            }
        }

        /// <summary>
        /// Disabled or unknown programs are ignored, so tapping them does not change the device.
        /// </summary>
        private void HandleMenuItemSelectRequested(object sender, MenuItemSelectRequestEventArgs e)
        {
            var program = programRepository.GetById(e.Id);

            if (program != null && program.Enabled)
            {
                connectionService.ChangeProgram(e.Id);
                UpdateConnectionProperties();
                Tracking.SendEvent("Program", "Changed",program.ProgramType.ToString(),program.ProgramNumber);
            }
        }

        /// <summary>
        /// Resolves a program name from the selected item, else from the master side device's
        /// program id, else from the repository's active program, and maps it to a background
        /// image.
        /// </summary>
        private string GetBackgroundImageForActiveProgram()
        {
            var programName = "";
            var activeProgramItem = ProgramSelector.ProgramItems.FirstOrDefault(item => item.Selected);
            if (activeProgramItem == null)
            {
                Side sideToPresent = GetSideToPresent();
                string activeProgramId = connectionService.Devices[sideToPresent].ProgramId;
                if (string.IsNullOrEmpty(activeProgramId))
                {
                    var activeProgram = programRepository.Programs.FirstOrDefault(program => program.IsActive);

                    if (activeProgram != null)
                    {
                        programName = activeProgram.Name;
                    }
                }
                else
                {
                    var activeProgram = programRepository.Programs.FirstOrDefault(program => program.Id == activeProgramId);
                    if (activeProgram != null)
                    {
                        programName = activeProgram.Name;
                    }
                }
            }
            else
            {
                programName = activeProgramItem.Name;
            }

            // Names are compared exactly; an empty or unmatched name gets the everyday background.
            switch (programName)
            {
                case "Noise":
                    return "program_bg_noise.png";
                case "Music":
                    return "program_bg_music.png";
                case "Outdoor":
                    return "program_bg_outdoor.png";
                case "A+Underw.":
                    return "sp_program_aqua_plus_bg.png";
                case "MiniMic":
                case "Streamer":
                case "TV Streamer":
                    return "program_bg_wireless.png";
                default:
                    return "program_bg_everyday.png";
            }
        }

        /// <summary>
        /// Applies repository changes to the selector incrementally; Replace removes the old items
        /// before adding the new ones so an item with the same id is not rejected as a duplicate.
        /// </summary>
        private void HandleProgramCollectionChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (var newProgram in e.NewItems.OfType<Program>())
                    {
                        AddProgramToProgramSelector(newProgram);
                    }

                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (var oldProgram in e.OldItems.OfType<Program>())
                    {
                        RemoveProgramFromProgramSelector(oldProgram);
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Replace:
                {
                    foreach (var oldProgram in e.OldItems.OfType<Program>())
                    {
                        RemoveProgramFromProgramSelector(oldProgram);
                    }

                    foreach (var newProgram in e.NewItems.OfType<Program>())
                    {
                        AddProgramToProgramSelector(newProgram);
                    }

                    break;
                }
                // Moves do not change which programs exist, so the selector is left alone.
                case NotifyCollectionChangedAction.Move:
                    break;
                // Reset clears the selector without adding anything back.
                case NotifyCollectionChangedAction.Reset:
                    ProgramSelector.RemoveAllProgramItems();
                    break;
                // Any other action value throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void HandleProgramRepositoryTypeChanged(object sender, EventArgs e)
        {
            UpdateProgramSelectorWithRepositoryItems();
        }

        /// <summary>
        /// If no watch service is registered nothing is sent; otherwise the selector's items are
        /// mapped back to repository programs, dropping ids the repository no longer knows.
        /// </summary>
        private void SendProgramSelectorProgramsToWatch()
        {
            // Check if watch service is initialized
            var isWatchServiceResolved = Mvx.IoCProvider.TryResolve(typeof(IWatchService), out var watchService);

            // If resolved, set the available programs
            if (isWatchServiceResolved)
            {
                var programs = ProgramSelector.ProgramItems.ToList().Select(item => programRepository.GetById(item.Id))
                    .Where(program => program != null).ToList();

                ((IWatchService)watchService).SetAvailablePrograms(programs);
            }
        }

        /// <summary>
        /// Programs for the opposite one-sided ear are skipped; bilateral programs pass the first
        /// check regardless of the master side.
        /// </summary>
        private void AddProgramToProgramSelector(Program program)
        {
            Side sideToPresent = GetSideToPresent();
            if (program.Side != ProgramSide.Bilateral)
            {
                if (sideToPresent == Side.Right && program.Side == ProgramSide.Left)
                {
                    return;
                }
                if (sideToPresent == Side.Left && program.Side == ProgramSide.Right)
                {
                    return;
                }
            }

            // Skips a program whose id is already listed, so repeated events do not create
            // duplicates.
            if (ProgramSelector.ProgramItems.Any() && ProgramSelector.ProgramItems.Any(item => item.Id == program.Id))
            {
                return;
            }

            // Once the selector has items, a program is added only if an item with the same Side
            // already exists; for example a Left program is skipped when only Bilateral items are
            // listed.
            if (ProgramSelector.ProgramItems.Any() && !ProgramSelector.ProgramItems.Any(item => item.Side == program.Side))
            {
                return;
            }

            ProgramSelector.AddProgramItem(GetProgramItem(program));

            // A program flagged active becomes the selected item as soon as it is added.
            if (program.IsActive)
            {
                UpdateProgramSelectorSelectedProgram(program.Id);
            }
        }

        private void RemoveProgramFromProgramSelector(Program program)
        {
            ProgramSelector.RemoveProgramItem(program.Id);
        }

        /// <summary>
        /// The streaming flag is true for Streaming and PlusStreaming programs, and the last
        /// argument is true when the program has no parent id.
        /// </summary>
        private static ProgramItem GetProgramItem(Program program)
        {
            return new ProgramItem(program.Side, program.Name, program.Id, program.IconPathNormal, program.IconPathSelected,
                program.ProgramType == ProgramType.PlusStreaming | program.ProgramType == ProgramType.Streaming, string.IsNullOrEmpty(program.ParentId))
            { Enabled = program.Enabled };
        }

        /// <summary>
        /// Selects the matching item and deselects all others; an id with no matching item changes
        /// nothing, leaving the previous selection in place.
        /// </summary>
        private void UpdateProgramSelectorSelectedProgram(string activeProgramId)
        {
            var selectedProgramItem = ProgramSelector.ProgramItems.FirstOrDefault(item => item.Id == activeProgramId);

            if (selectedProgramItem != null)
            {
                foreach (var programItem in ProgramSelector.ProgramItems)
                {
                    if (programItem != selectedProgramItem)
                    {
                        programItem.Selected = false;
                    }
                }

                selectedProgramItem.Selected = true;
            }
        }

        /// <summary>
        /// Prefers the stored level of the selected program; if there is none or the repository
        /// lacks it, reads the master side device's current level. The mid and treble getters below
        /// follow the same order.
        /// </summary>
        private int GetActiveProgramBassLevel()
        {
            if (ActiveProgram != null)
            {
                var activeProgram = programRepository.GetById(ActiveProgram.Id);
                if (activeProgram != null)
                {
                    return activeProgram.BassLevel;
                }
            }

            return connectionService.Devices[GetSideToPresent()].BassLevel;
        }

        private int GetActiveProgramMidLevel()
        {
            if (ActiveProgram != null)
            {
                var activeProgram = programRepository.GetById(ActiveProgram.Id);
                if (activeProgram != null)
                {
                    return activeProgram.MiddleLevel;
                }
            }

            return connectionService.Devices[GetSideToPresent()].MiddleLevel;
        }

        private int GetActiveProgramTrebleLevel()
        {
            if (ActiveProgram != null)
            {
                var activeProgram = programRepository.GetById(ActiveProgram.Id);
                if (activeProgram != null)
                {
                    return activeProgram.TrebleLevel;
                }
            }

            return connectionService.Devices[GetSideToPresent()].TrebleLevel;
        }

        #endregion

        #region Volume related code

        private bool volumeLevelChanging;
        private int currentVolumeLevel;

        /// <summary>
        /// Returns a new empty collection on every read.
        /// </summary>
        public ObservableCollection<ProgramItem> StreamingDevices => new ObservableCollection<ProgramItem>();

        public string VolumeLevelText => TextSource.GetText("GUI.Signal.VolumeLevel");

        public bool VolumeLevelChanging
        {
            get => volumeLevelChanging;

            set
            {
                volumeLevelChanging = value;
                this.RaisePropertyChanged("VolumeLevelChanging");
            }
        }

        /// <summary>
        /// Empty when the side icon is hidden; otherwise points at the left side when the left
        /// microphone or streaming is muted, else at the right side.
        /// </summary>
        public string MutedSpSideIcon
        {
            get
            {
                if (!MutedSpSideIconIsVisible)
                {
                    return "";
                }

                return !LeftSpVolumeMuted && !LeftStreamingDeviceMuted ? "right_side" : "left_side";
            }
        }

        /// <summary>
        /// Hidden in a unilateral mute state or when both sides share the same mute, since there is
        /// no single side to point at.
        /// </summary>
        public bool MutedSpSideIconIsVisible => !(UnilateralSpVolumeMuted || UniLateralStreamingDeviceMuted || LeftSpVolumeMuted & RightSpVolumeMuted || LeftStreamingDeviceMuted & RightStreamingDeviceMuted);
        

        public int CurrentVolumeLevel
        {
            get => currentVolumeLevel;

            set
            {
                currentVolumeLevel = value;
                this.RaisePropertyChanged("CurrentVolumeLevel");
            }
        }

        /// <summary>
        /// Writes the level to the device object, refreshes connection properties and sends a
        /// tracking event named after the side.
        /// </summary>
        public void SetVolumeLevel(Side side, int volumeLevel)
        {
            connectionService.Devices[side].VolumeLevel = volumeLevel;
            UpdateConnectionProperties();

            Tracking.SendEvent("Volume",side == Side.Left ? "Microphone Volume Left" : "Microphone Volume Right",volumeLevel.ToString());
        }

        public int GetVolumeLevel(Side side) => connectionService.Devices[side].VolumeLevel;

        public void SetStreamingLevel(Side side, int streamingLevel)
        {
            connectionService.Devices[side].StreamingLevel = streamingLevel;
            UpdateConnectionProperties();

            Tracking.SendEvent("Volume", side == Side.Left ? "Streaming Volume Left" : "Streaming Volume Right", streamingLevel.ToString());
        }

        public int GetStreamingLevel(Side side) => connectionService.Devices[side].StreamingLevel;

        /// <summary>
        /// Returns early when the state already matches, so no write, refresh or tracking event
        /// happens for a repeated value.
        /// </summary>
        public void UpdateVolumeMuteState(Side side, bool muted)
        {
            if (connectionService.Devices[side].VolumeMute == muted)
            {
                return;
            }

            connectionService.Devices[side].VolumeMute = muted;
            UpdateConnectionProperties();

            Tracking.SendEvent("Volume", side == Side.Left ? "Microphone Volume Left" : "Microphone Volume Right", muted ? "Mute" : "Unmute");
        }

        /// <summary>
        /// Unlike UpdateVolumeMuteState, it writes, refreshes and tracks on each call even when the
        /// state is unchanged.
        /// </summary>
        public void SetStreamingMuteState(Side side, bool muted)
        {
            connectionService.Devices[side].StreamingMute = muted;
            UpdateConnectionProperties();

            Tracking.SendEvent("Volume", side == Side.Left ? "Streaming Volume Left" : "Streaming Volume Right", muted ? "Mute" : "Unmute");
        }

        /// <summary>
        /// Any one muted microphone or streaming channel on either side counts as muted.
        /// </summary>
        public bool MasterVolumeMuted => RightSpVolumeMuted || LeftSpVolumeMuted || RightStreamingDeviceMuted || LeftStreamingDeviceMuted;

        private Command handleConnectionStatusViewTap;
        /// <summary>
        /// A tap on the status banner unmutes every muted channel on both sides, then opens guided
        /// connect if it is currently allowed.
        /// </summary>
        public ICommand HandleConnectionStatusViewTap =>
            handleConnectionStatusViewTap = handleConnectionStatusViewTap ?? new Command(() =>
            {
                if (RightSpVolumeMuted)
                {
                    UpdateVolumeMuteState(Side.Right, false);
                }

                if (LeftSpVolumeMuted)
                {
                    UpdateVolumeMuteState(Side.Left, false);
                }

                if (RightStreamingDeviceMuted)
                {
                    SetStreamingMuteState(Side.Right, false);
                }

                if (LeftStreamingDeviceMuted)
                {
                    SetStreamingMuteState(Side.Left, false);
                }

                if (CanEnterGuidedConnect)
                {
                    ShowGuidedConnectCommand.Execute(null);
                }
            }
            );

        /// <summary>
        /// Left is primary when the left side is available and the right is not; in every other
        /// case the right side is primary.
        /// </summary>
        public Side PrimaryVolumeSide => LeftSideAvailable && !RightSideAvailable ? Side.Left : Side.Right;

        public Side SecondaryVolumeSide => PrimaryVolumeSide == Side.Right ? Side.Left : Side.Right;

        /// <summary>
        /// A side counts when it is available or its microphone is muted; exactly one counting side
        /// gives true, for example right available and left unavailable and unmuted gives true,
        /// while both available gives false.
        /// </summary>
        public bool UnilateralSpVolumeMuted => (RightSideAvailable || RightSpVolumeMuted) ^ (LeftSideAvailable || LeftSpVolumeMuted);

        /// <summary>
        /// Same exclusive-or rule as UnilateralSpVolumeMuted, using streaming mute instead of
        /// microphone mute.
        /// </summary>
        private bool UniLateralStreamingDeviceMuted => (RightSideAvailable || RightStreamingDeviceMuted) ^ (LeftSideAvailable || LeftStreamingDeviceMuted);

        private bool LeftSpVolumeMuted => connectionService.Devices[Side.Left].VolumeMute;

        private bool RightSpVolumeMuted => connectionService.Devices[Side.Right].VolumeMute;

        private bool LeftStreamingDeviceMuted => connectionService.Devices[Side.Left].StreamingMute;

        private bool RightStreamingDeviceMuted => connectionService.Devices[Side.Right].StreamingMute;

        #endregion Volume related code

    }
}
