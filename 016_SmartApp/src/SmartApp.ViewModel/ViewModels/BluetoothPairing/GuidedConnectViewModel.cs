/*
 * Drives a guided Bluetooth connection screen for one or two sound processors, stepping through
 * Bluetooth on, paired, trusted bond, detected and connected, and showing a tick, a cross or a
 * loading state for each side. Events from the diagnostics, trusted bond and connection services,
 * and messenger messages, update per-side flags and usually restart a shared System.Timers.Timer
 * instead of acting at once. When that timer elapses, the code re-reads diagnostics and publishes
 * a GuidedConnectStatusMessage that switches the view. InitViewModel starts the flow, Restart
 * followed by InitViewModel retries it, and Clear tears it down. When the required sides are
 * connected, the screen closes itself and navigates home.
 */
namespace SmartApp.ViewModel
{
    using Microsoft.AppCenter.Crashes;
    using MvvmCross;
    using MvvmCross.Plugin.Messenger;
    using Nito.AsyncEx;
    using Serilog;
    using SmartApp.Core.Services.Settings;
    using SmartApp.Core;
    using SmartApp.Core.Enumerations;
    using SmartApp.Core.Events;
    using SmartApp.Core.Helpers;
    using SmartApp.Core.Interfaces;
    using SmartApp.Core.Rx;
    using SmartApp.Core.Services;
    using SmartApp.Core.Services.Connection;
    using SmartApp.Core.Services.Locations;
    using SmartApp.Core.Services.Tracking;
    using SmartApp.ViewModel.Enumerations;
    using SmartApp.ViewModel.Messages;
    using SmartApp.ViewModel.RxEvents;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows.Input;

    using DependencyService = Xamarin.Forms.DependencyService;
    using Device = Xamarin.Forms.Device;
    using DeviceInfo = Xamarin.Essentials.DeviceInfo;
    using DevicePlatform = Xamarin.Essentials.DevicePlatform;
    using Environment = System.Environment;
    using Timer = System.Timers.Timer;

    public partial class GuidedConnectViewModel : ViewModelBase
    {
        /// <summary>
        /// The four timeout constants are chosen in HandleDiscoveryAttemptTrigger from the
        /// discovered family and configuration. The default unilateral value of 10000 ms is also
        /// the constructor's interval and the default argument of RestartDiagnosticTimerSilently,
        /// so most restarts run on a 10 s countdown.
        /// </summary>
        private const int DIAGNOSTIC_TIMOUT_BAHA5_UNILATERAL_IN_MS = 15000;
        private const int DIAGNOSTIC_TIMOUT_BAHA5_BILATERAL_IN_MS = 25000;
        private const int DIAGNOSTIC_TIMOUT_DEFAULT_UNILATERAL_IN_MS = 10000;
        private const int DIAGNOSTIC_TIMOUT_DEFAULT_BILATERAL_IN_MS = 12000;
        /// <summary>
        /// Wait in SignalScanningForDeviceNeedForAndroid between publishing the restart prompt and
        /// publishing the pairing search screen: 7000 ms.
        /// </summary>
        private const int PAUSE_BETWEEN_RESTART_AND_SEARCH_FOR_SP_SCREENS = 7000;
        /// <summary>
        /// Limit for numberOfConnectRetries, which both retry commands share. With a value of 2,
        /// presses at counts 0 and 1 take the quick cached-info retry and increment the count. The
        /// press at count 2 takes the fallback branch and resets the count to 0.
        /// </summary>
        private const int MAXIMUM_NUMBER_OF_CONNECT_RETRIES = 2;

        /// <summary>
        /// These eight constants are positional arguments for the UpdateStatusFor methods. ICON
        /// values fill the two "enabled" parameters and CHECK values fill the two "completed"
        /// parameters. ENABLED and COMPLETED are both true, and DISABLED and INCOMPLETE are both
        /// false, so the names only mark intent. A call that passes a CHECK constant in an enabled
        /// slot has the same effect.
        /// </summary>
        private const bool LEFT_SP_STATUS_ICON_ENABLED = true;
        private const bool RIGHT_SP_STATUS_ICON_ENABLED = true;

        private const bool LEFT_SP_STATUS_CHECK_COMPLETED = true;
        private const bool RIGHT_SP_STATUS_CHECK_COMPLETED = true;

        private const bool LEFT_SP_STATUS_ICON_DISABLED = false;
        private const bool RIGHT_SP_STATUS_ICON_DISABLED = false;

        private const bool LEFT_SP_STATUS_CHECK_INCOMPLETE = false;
        private const bool RIGHT_SP_STATUS_CHECK_INCOMPLETE = false;

        /// <summary>
        /// Written by InitializeOnEnterOrBluetoothStateChange. HandleAppEnteredForeground compares
        /// it with the live adapter state to notice Bluetooth being switched on while the app was
        /// away.
        /// </summary>
        private bool isBluetoothOn;

        /// <summary>
        /// Every service here is resolved through the MvvmCross IoC provider in the constructor,
        /// not injected.
        /// </summary>
        private readonly IMvxMessenger messenger;
        private readonly IConnectionService connectionService;
        private readonly IFeatureConfiguration featureConfiguration;

        private readonly ISettingsService settingsService;
        private readonly IAccountSettingsService accountSettingsService;
        private readonly IExceptionTrackingService exceptionTrackingService;

        /// <summary>
        /// Source of presence, paired, recently detected, connected and adapter state. Most
        /// decisions in this class query it live instead of relying on the cached flags below.
        /// </summary>
        private readonly ISupportsDiagnostic diagnostics;
        private readonly ITrustedBondService trustedBondService;

        private readonly IDeviceSettings deviceSettings;

        /// <summary>
        /// Static, so one lock serialises InitializeOnEnterOrBluetoothStateChange across all
        /// instances of this view model, not just this one.
        /// </summary>
        private static readonly AsyncLock lockObjectInitializeOnEnterOrBluetoothStateChange = new AsyncLock();

        /// <summary>
        /// Central debounce timer. Event handlers restart it, and each Elapsed runs
        /// HandleDiagnosticTimerElapsed, which re-reads diagnostics and chooses the next view.
        /// Clear disposes it and sets it to null, and RestartDiagnosticTimerSilently re-creates it
        /// when it is null.
        /// </summary>
        private Timer diagnosticTimer;
        /// <summary>
        /// HandleBluetoothStateChanged enqueues adapter events here with a null-conditional call.
        /// Once Clear has disposed the queue and nulled the field, those events are dropped.
        /// </summary>
        private RxQueuePubSub bluetoothQueue;

        /// <summary>
        /// Live per-side results copied from diagnostics and the trusted bond service. Each
        /// property setter also raises the matching icon property.
        /// </summary>
        private bool isRightSoundProcessorPaired;
        private bool isLeftSoundProcessorPaired;
        private bool isRightSoundProcessorDetected;
        private bool isLeftSoundProcessorDetected;
        private bool isRightSoundProcessorConnected;
        private bool isLeftSoundProcessorConnected;
        /// <summary>
        /// "CheckEnabled" flags receive the first pair of arguments of each UpdateStatusFor method
        /// and raise the matching icon property when set.
        /// </summary>
        private bool isPairedRightStateCheckEnabled;
        private bool isPairedLeftStateCheckEnabled;
        private bool isDetectRightStateCheckEnabled;
        private bool isDetectLeftStateCheckEnabled;
        private bool isConnectRightStateCheckEnabled;
        private bool isConnectLeftStateCheckEnabled;
        private bool isTBondRightStateCheckEnabled;
        private bool isTBondLeftStateCheckEnabled;
        private bool isTBondRightEstablished;
        private bool isTBondLeftEstablished;

        /// <summary>
        /// "StatusCheckComplete" flags receive the second pair of arguments. They are false while a
        /// step's check is still running and true once its result is settled.
        /// HandleSoundProcessorConnectionStates copies them one step down the chain each time the
        /// timer elapses.
        /// </summary>
        private bool isPairedRightStateStatusCheckComplete;
        private bool isPairedLeftStateStatusCheckComplete;
        private bool isDetectRightStateStatusCheckComplete;
        private bool isDetectLeftStateStatusCheckComplete;
        private bool isConnectLeftStateStatusCheckComplete;
        private bool isConnectRightStateStatusCheckComplete;
        private bool isTBondRightStateStatusCheckComplete;
        private bool isTBondLeftStateStatusCheckComplete;

        private ICommand retryTrustedBondCommand;
        private ICommand exitGuidedConnectCommand;
        private ICommand retryDetectionProcessCommand;
        private ICommand closeCommand;
        private ICommand showMeHowTapCommand;
        private ICommand goToAppSettingsCommand;

        private MvxSubscriptionToken trustedBondStatusToken;
        /// <summary>
        /// Set when a trusted bond phase reports it should start, and by the Android cached-info
        /// retry. While it is true, a timer elapse with nothing paired only stops the timer,
        /// instead of showing an error or the restart screens. Clear and Restart reset it.
        /// </summary>
        private bool pairingRequested;
        /// <summary>
        /// Shared count for RetryTrustedBondCommand and RetryDetectionProcessCommand, compared
        /// against MAXIMUM_NUMBER_OF_CONNECT_RETRIES.
        /// </summary>
        private int numberOfConnectRetries;
        private readonly IApplicationActivityService applicationActivityService;
        private bool goToAppSettingsButtonIsVisible;
        /// <summary>
        /// Re-entry guard for InitializeOnEnterOrBluetoothStateChange. It is read before the lock
        /// is taken and reset in that method's finally block.
        /// </summary>
        private bool initializingOnEnterOrBluetoothStateChange;
        private MvxSubscriptionToken connectionStatusToken;

        /// <summary>
        /// Resolves services and creates the timer with the 10 s default interval. The timer is
        /// neither started nor given an Elapsed handler here;
        /// InitializeOnEnterOrBluetoothStateChange or RestartDiagnosticTimerSilently does both
        /// later.
        /// </summary>
        public GuidedConnectViewModel()
        {
            this.ScreenName = ScreenNameType.GuidedConnect;
            this.diagnostics = Mvx.IoCProvider.Resolve<ISupportsDiagnostic>();
            this.trustedBondService = Mvx.IoCProvider.Resolve<ITrustedBondService>();
            this.settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            this.accountSettingsService = Mvx.IoCProvider.Resolve<IAccountSettingsService>();
            this.exceptionTrackingService = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();
            this.deviceSettings = Mvx.IoCProvider.Resolve<IDeviceSettings>();
            this.diagnosticTimer = new Timer(DIAGNOSTIC_TIMOUT_DEFAULT_UNILATERAL_IN_MS);
            this.messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            this.connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            this.featureConfiguration = Mvx.IoCProvider.Resolve<IFeatureConfiguration>();
            this.bluetoothQueue = new RxQueuePubSub();

            // Stays false until the auto-close path in HandleTrustedBondSetupCompletedAsync sets
            // it after a successful connection.
            this.IsOkToClearOnViewDisappear = false;
            this.IsInitialized = false;
            this.applicationActivityService = Mvx.IoCProvider.Resolve<IApplicationActivityService>();
        }

        /// <summary>
        /// Entry point for the screen and for both retry commands. It runs Init, then attaches the
        /// diagnostics and foreground handlers with +=. Calling it a second time without Restart or
        /// Clear in between therefore adds a second copy of each handler. It ends by publishing the
        /// Bluetooth permission request message.
        /// </summary>
        public async Task InitViewModel()
        {
            this.Init();
            /*
                This SoundProcessorStateChanged event belongs to the diagnostics object which
                gives information regarding whether the sound processor has been:
                - paired
                - connected and discovered/detected.

                Each time this event fires the GuidedConnect UI is updated with regards to where the process is.
             */
            this.diagnostics.SoundProcessorStateChanged += this.HandleSoundProcessorStateChanged;

            /*
                This BluetoothStateChanged event belongs to the diagnostics object which gives
                information regarding whether the bluetooth on the phone has been turned on or off.
             */
            this.diagnostics.BluetoothStateChanged += this.HandleBluetoothStateChanged;

            this.applicationActivityService.AppEnteredForeground += this.HandleAppEnteredForeground;

            // In DEBUG builds on a virtual device this navigates home and clears the view model
            // without waiting; otherwise it does nothing.
            this.NavigateToHomeViewModelIfOnSimulatorAndDebug();

            this.messenger.Publish(new TriggerBluetothPermissionsRequestMessage(this));
        }

        /// <summary>
        /// Raises IsDemoMode so bindings re-read settingsService.DemoMode. The message itself is
        /// not inspected.
        /// </summary>
        private void DemoModeChange(DemoModeStatusMessage msg)
        {
            this.RaisePropertyChanged(() => this.IsDemoMode);
        }

        /// <summary>
        /// Full teardown. It detaches the handlers this class attaches and disposes the timer and
        /// the queue, setting both fields to null. It releases both messenger tokens, resets the
        /// view with None, and clears pairingRequested and IsInitialized. Removing a delegate that
        /// is not attached has no effect, so the repeated diagnostics removals are harmless.
        /// </summary>
        public override void Clear()
        {
            diagnostics.BluetoothStateChanged -= this.HandleBluetoothStateChanged;

            diagnostics.SoundProcessorStateChanged -= this.HandleSoundProcessorStateChanged;

            if (this.diagnosticTimer != null)
            {
                this.diagnosticTimer.Elapsed -= this.HandleDiagnosticTimerElapsed;
                this.diagnosticTimer.Stop();
                this.diagnosticTimer.Dispose();
                this.diagnosticTimer = null;
            }

            this.diagnostics.BluetoothStateChanged -= this.HandleBluetoothStateChanged;
            this.diagnostics.SoundProcessorStateChanged -= this.HandleSoundProcessorStateChanged;
            this.trustedBondService.TrustedBondSetupCompleted -= this.HandleTrustedBondSetupCompleted;
            this.trustedBondService.TrustedBondStateChanged -= this.HandleTrustedBondStateChanged;
            this.connectionService.DiscoveryAttemptTriggered -= this.HandleDiscoveryAttemptTrigger;
            this.connectionService.DiscoveryAttemptFailedOrTimedOut -= this.HandleDiscoveryAttemptFailedOrTimedOut;
            this.diagnostics.TrustedBondRequired -= this.HandleTrustedBondRequired;
            this.applicationActivityService.AppEnteredForeground -= this.HandleAppEnteredForeground;

            if (this.trustedBondStatusToken != null)
            {
                this.messenger.Unsubscribe<TrustedBondStageMessage>(this.trustedBondStatusToken);
            }

            if (this.connectionStatusToken != null)
            {
                this.messenger.Unsubscribe<ConnectStatusMessage>(this.connectionStatusToken);
            }

            // After Dispose the field is nulled, so the null-conditional enqueue in the Bluetooth
            // event handler skips further events.
            this.bluetoothQueue?.Dispose();
            this.bluetoothQueue = null;

            this.messenger.Publish(
                new GuidedConnectStatusMessage(this) {
                    GuidedConnectStatus = GuidedConnectStatusType.None
                });
            // The retry count is not reset here, so it carries over to a later session of the same
            // instance.
            this.pairingRequested = false;
            this.IsInitialized = false;
        }

        /// <summary>
        /// Partial reset that the retry commands run before calling InitViewModel again. It hides
        /// ticks and error views, stops the timer, and detaches the diagnostics and Elapsed
        /// handlers so that InitViewModel's += does not double them. The diagnostics handlers are
        /// detached only when the timer exists, because their removal sits inside that null check.
        /// Unlike Clear, it keeps the timer, the queue, the connection token and the retry count.
        /// </summary>
        public void Restart()
        {
            this.HideDiagnosticStatusTicks();
            this.RemoveAllErrorViews();
            if (this.diagnosticTimer != null)
            {
                this.StopDiagnosticTimerSilently();
                this.diagnostics.BluetoothStateChanged -= this.HandleBluetoothStateChanged;
                this.diagnostics.SoundProcessorStateChanged -= this.HandleSoundProcessorStateChanged;
                this.diagnosticTimer.Elapsed -= this.HandleDiagnosticTimerElapsed;
            }

            this.trustedBondService.TrustedBondSetupCompleted -= this.HandleTrustedBondSetupCompleted;
            this.messenger.Unsubscribe<TrustedBondStageMessage>(this.trustedBondStatusToken);
            this.pairingRequested = false;
        }

        public bool IsOkToClearOnViewDisappear { get; private set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Presence comes from diagnostics, not from the paired flags, so this can be true before
        /// pairing completes.
        /// </summary>
        public bool HasLeftSoundProcessor => this.diagnostics.IsSoundProcessorPresentOnSide(Side.Left);

        /// <summary>
        /// True unless a left processor is present without a right one. Left only gives false.
        /// Right only, both, or neither gives true, so a setup where nothing is present defaults to
        /// the right side.
        /// </summary>
        public bool HasRightOrDefaultSoundProcessor => !this.HasLeftSoundProcessor || this.diagnostics.IsSoundProcessorPresentOnSide(Side.Right);

        public bool IsDemoMode => this.settingsService.DemoMode;

        /// <summary>
        /// The setter raises BluetoothStateIcon, which reads diagnostics.IsBluetoothEnabled()
        /// directly rather than this field. It does not raise IsBluetoothOn itself.
        /// </summary>
        public bool IsBluetoothOn
        {
            get => this.isBluetoothOn;
            private set
            {
                this.isBluetoothOn = value;
                this.RaisePropertyChanged(() => this.BluetoothStateIcon);
            }
        }

        /// <summary>
        /// Besides the icon, this raises HasRightOrDefaultSoundProcessor and
        /// TrustedConnectionIsRequired. Both are computed from diagnostics and feature settings, so
        /// raising them makes bindings re-query those values whenever pairing changes.
        /// </summary>
        public bool IsRightSoundProcessorPaired
        {
            get => this.isRightSoundProcessorPaired;
            private set
            {
                this.isRightSoundProcessorPaired = value;
                this.RaisePropertyChanged(() => this.IsRightSoundProcessorPaired);
                this.RaisePropertyChanged(() => this.PairedStateRightIcon);
                this.RaisePropertyChanged(() => this.HasRightOrDefaultSoundProcessor);
                this.RaisePropertyChanged(() => this.TrustedConnectionIsRequired);
            }
        }

        /// <summary>
        /// Mirrors the right-side setter, raising HasLeftSoundProcessor instead.
        /// </summary>
        public bool IsLeftSoundProcessorPaired
        {
            get => this.isLeftSoundProcessorPaired;
            private set
            {
                this.isLeftSoundProcessorPaired = value;
                this.RaisePropertyChanged(() => this.IsLeftSoundProcessorPaired);
                this.RaisePropertyChanged(() => this.PairedStateLeftIcon);
                this.RaisePropertyChanged(() => this.HasLeftSoundProcessor);
                this.RaisePropertyChanged(() => this.TrustedConnectionIsRequired);
            }
        }

        public bool IsRightSoundProcessorDetected
        {
            get => this.isRightSoundProcessorDetected;
            private set
            {
                this.isRightSoundProcessorDetected = value;
                this.RaisePropertyChanged(() => this.IsRightSoundProcessorDetected);
                this.RaisePropertyChanged(() => this.DetectedStateRightIcon);
            }
        }

        public bool IsLeftSoundProcessorDetected
        {
            get => this.isLeftSoundProcessorDetected;
            private set
            {
                this.isLeftSoundProcessorDetected = value;
                this.RaisePropertyChanged(() => this.IsLeftSoundProcessorDetected);
                this.RaisePropertyChanged(() => this.DetectedStateLeftIcon);
            }
        }

        public bool IsRightSoundProcessorConnected
        {
            get => this.isRightSoundProcessorConnected;
            private set
            {
                this.isRightSoundProcessorConnected = value;
                this.RaisePropertyChanged(() => this.IsRightSoundProcessorConnected);
                this.RaisePropertyChanged(() => this.ConnectedStateRightIcon);
            }
        }

        public bool IsLeftSoundProcessorConnected
        {
            get => this.isLeftSoundProcessorConnected;
            private set
            {
                this.isLeftSoundProcessorConnected = value;
                this.RaisePropertyChanged(() => this.IsLeftSoundProcessorConnected);
                this.RaisePropertyChanged(() => this.ConnectedStateLeftIcon);
            }
        }

        public bool IsPairedRightStateCheckEnabled
        {
            get => this.isPairedRightStateCheckEnabled;
            private set
            {
                this.isPairedRightStateCheckEnabled = value;
                this.RaisePropertyChanged(() => this.IsPairedRightStateCheckEnabled);
                this.RaisePropertyChanged(() => this.PairedStateRightIcon);
            }
        }

        public bool IsPairedLeftStateCheckEnabled
        {
            get => this.isPairedLeftStateCheckEnabled;
            private set
            {
                this.isPairedLeftStateCheckEnabled = value;
                this.RaisePropertyChanged(() => this.IsPairedLeftStateCheckEnabled);
                this.RaisePropertyChanged(() => this.PairedStateLeftIcon);
            }
        }

        public bool IsDetectRightStateCheckEnabled
        {
            get => this.isDetectRightStateCheckEnabled;
            private set
            {
                this.isDetectRightStateCheckEnabled = value;
                this.RaisePropertyChanged(() => this.IsDetectRightStateCheckEnabled);
                this.RaisePropertyChanged(() => this.DetectedStateRightIcon);
            }
        }

        public bool IsDetectLeftStateCheckEnabled
        {
            get => this.isDetectLeftStateCheckEnabled;
            private set
            {
                this.isDetectLeftStateCheckEnabled = value;
                this.RaisePropertyChanged(() => this.IsDetectLeftStateCheckEnabled);
                this.RaisePropertyChanged(() => this.DetectedStateLeftIcon);
            }
        }

        public bool IsConnectRightStateCheckEnabled
        {
            get => this.isConnectRightStateCheckEnabled;
            private set
            {
                this.isConnectRightStateCheckEnabled = value;
                this.RaisePropertyChanged(() => this.IsConnectRightStateCheckEnabled);
                this.RaisePropertyChanged(() => this.ConnectedStateRightIcon);
            }
        }

        public bool IsConnectLeftStateCheckEnabled
        {
            get => this.isConnectLeftStateCheckEnabled;
            private set
            {
                this.isConnectLeftStateCheckEnabled = value;
                this.RaisePropertyChanged(() => this.IsConnectLeftStateCheckEnabled);
                this.RaisePropertyChanged(() => this.ConnectedStateLeftIcon);
            }
        }

        /// <summary>
        /// Unlike the other step flags, the trusted bond CheckEnabled setters raise no icon
        /// property. The bond icons follow IsTBondLeftEstablished and IsTBondRightEstablished
        /// instead.
        /// </summary>
        public bool IsTBondLeftStateCheckEnabled
        {
            get => this.isTBondLeftStateCheckEnabled;
            private set
            {
                this.isTBondLeftStateCheckEnabled = value;
                this.RaisePropertyChanged(() => this.IsTBondLeftStateCheckEnabled);
            }
        }

        public bool IsTBondRightStateCheckEnabled
        {
            get => this.isTBondRightStateCheckEnabled;
            private set
            {
                this.isTBondRightStateCheckEnabled = value;
                this.RaisePropertyChanged(() => this.IsTBondRightStateCheckEnabled);
            }
        }

        public bool IsPairedRightStateStatusCheckComplete
        {
            get => this.isPairedRightStateStatusCheckComplete;
            private set
            {
                this.isPairedRightStateStatusCheckComplete = value;
                this.RaisePropertyChanged(() => this.IsPairedRightStateStatusCheckComplete);
            }
        }

        public bool IsPairedLeftStateStatusCheckComplete
        {
            get => this.isPairedLeftStateStatusCheckComplete;
            private set
            {
                this.isPairedLeftStateStatusCheckComplete = value;
                this.RaisePropertyChanged(() => this.IsPairedLeftStateStatusCheckComplete);
            }
        }

        public bool IsDetectRightStateStatusCheckComplete
        {
            get => this.isDetectRightStateStatusCheckComplete;
            private set
            {
                this.isDetectRightStateStatusCheckComplete = value;
                this.RaisePropertyChanged(() => this.IsDetectRightStateStatusCheckComplete);
            }
        }

        public bool IsDetectLeftStateStatusCheckComplete
        {
            get => this.isDetectLeftStateStatusCheckComplete;
            private set
            {
                this.isDetectLeftStateStatusCheckComplete = value;
                this.RaisePropertyChanged(() => this.IsDetectLeftStateStatusCheckComplete);
            }
        }

        public bool IsConnectLeftStateStatusCheckComplete
        {
            get => this.isConnectLeftStateStatusCheckComplete;
            private set
            {
                this.isConnectLeftStateStatusCheckComplete = value;
                this.RaisePropertyChanged(() => this.IsConnectLeftStateStatusCheckComplete);
            }
        }

        public bool IsConnectRightStateStatusCheckComplete
        {
            get => this.isConnectRightStateStatusCheckComplete;
            private set
            {
                this.isConnectRightStateStatusCheckComplete = value;
                this.RaisePropertyChanged(() => this.IsConnectRightStateStatusCheckComplete);
            }
        }

        public bool IsTBondRightStateStatusCheckComplete
        {
            get => this.isTBondRightStateStatusCheckComplete;
            private set
            {
                // Stores the value ORed with "no trusted connection required". When no bond is
                // needed, this step therefore reads as complete even after
                // HideDiagnosticStatusTicks passes false. Example: required is false and value is
                // false, so true is stored.
                this.isTBondRightStateStatusCheckComplete = value || !this.TrustedConnectionIsRequired;
                this.RaisePropertyChanged(() => this.IsTBondRightStateStatusCheckComplete);
            }
        }

        public bool IsTBondLeftStateStatusCheckComplete
        {
            get => this.isTBondLeftStateStatusCheckComplete;
            private set
            {
                // Same rule as the right side: false becomes true when no trusted connection is
                // required.
                this.isTBondLeftStateStatusCheckComplete = value || !this.TrustedConnectionIsRequired;
                this.RaisePropertyChanged(() => this.IsTBondLeftStateStatusCheckComplete);
            }
        }

        public bool IsTBondRightEstablished
        {
            get => this.isTBondRightEstablished;
            private set
            {
                this.isTBondRightEstablished = value;
                this.RaisePropertyChanged(() => this.IsTBondRightEstablished);
                this.RaisePropertyChanged(() => this.TrustedBondRightIcon);
            }
        }

        public bool IsTBondLeftEstablished
        {
            get => this.isTBondLeftEstablished;
            private set
            {
                this.isTBondLeftEstablished = value;
                this.RaisePropertyChanged(() => this.IsTBondLeftEstablished);
                this.RaisePropertyChanged(() => this.TrustedBondLeftIcon);
            }
        }

        public string BluetoothStateText => this.TextSource.GetText("GuidedConnect.Bluetooth.List");

        public string PairingStateText => this.TextSource.GetText("GuidedConnect.Paired.List");

        public string TrustedBondStateText => this.TextSource.GetText("GuidedConnect.TrustedBond.List");

        public string ConnectionCompleteStateText => this.TextSource.GetText("GuidedConnect.Synced.List");

        public string DetectStateText => this.TextSource.GetText("GuidedConnect.Detected.List");

        /// <summary>
        /// Chooses by the Device.RuntimePlatform string. Every platform other than "iOS" gets the
        /// Android text, which may add a permission-denied hint.
        /// </summary>
        public string BluetoothOffText
        {
            get
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    return TextSource.GetText("GuidedConnect.Bluetooth.Description01") + Environment.NewLine +
                           TextSource.GetText("System.Notification.Bluetooth.AllowNewConnections");
                }

                return GetAndroidBluetoothOfText();
            }
        }

        public string PairFailReminderInfoText => this.TextSource.GetText("Connect.Troubleshooting.PairFail.Reminder");

        public string PairFailRestartSoundProcessorText => this.TextSource.GetText("GuidedConnect.Paired.Description02");

        /// <summary>
        /// iOS shows Description01, and every other platform shows the restart hint Description02.
        /// </summary>
        public string PairFailText => this.deviceSettings.Platform != PlatformType.iOS ? this.TextSource.GetText("GuidedConnect.Paired.Description02") : this.TextSource.GetText("GuidedConnect.Paired.Description01");

        public string DetectFailText => this.TextSource.GetText("GuidedConnect.Detected.Description01");

        public string SoundProcessorConnectingText => this.TextSource.GetText("GuidedConnect.Connecting.List");

        public string PairFailButtonShowMeHowText => this.TextSource.GetText("Connect.Troubleshooting.PairFail.ShowMe.Text");

        public string PairFailButtonShowMeHowLinkAndroid => this.TextSource.GetText("Connect.Troubleshooting.PairFail.ShowMeAndroid.Link");

        public string TitleText => this.TextSource.GetText("GuidedConnect.PageTitle");

        public string PairFailButtonRetryText => this.TextSource.GetText("Connect.Troubleshooting.PairFail.Retry");

        public string DetectFailInfoText => this.TextSource.GetText("TroubleConnectingPopup.Title");

        public string BilateralOnlyOneConnectedInfoText => this.TextSource.GetText("Connect.Troubleshooting.DetectBilateralOnlyOne");

        public string BilateralOnlyOneConnectedButtonText => this.TextSource.GetText("Connect.Troubleshooting.DetectBilateralFail.Continue");

        public string TrustedBondFailedText => this.TextSource.GetText("GuidedConnect.TrustedBond.Description02");

        /// <summary>
        /// Filled by UpdateSoundProcessorConnectView just before the not-connected view is
        /// published. Its setter raises no change notification.
        /// </summary>
        public string ConnectionFailedText { get; private set; }

        public string RestartSPInfoText => this.TextSource.GetText("GuidedConnect.Paired.Description02");

        public string iPhoneSPPairInfoText => this.TextSource.GetText("GuidedConnect.Paired.Description01");

        public string OrText => this.TextSource.GetText("FirstTimeView.GettingStarted.Or");

        public string RetryText => this.TextSource.GetText("GUI.Generic.Retry");

        public string ExitGuidedConnectText => this.TextSource.GetText("GUI.Generic.Exit");

        public string GoToAppSettingsText => this.TextSource.GetText("GUI.Generic.GoToAppSettings");

        /// <summary>
        /// True if diagnostics reports that a bond is needed or the feature configuration enables
        /// trusted connections. When false, RequiredTrustedConnectionStage marks the bond step done
        /// without running it.
        /// </summary>
        public bool TrustedConnectionIsRequired => this.diagnostics.TrustedBondIsRequired || this.featureConfiguration.SupportsTrustedConnection;

        /// <summary>
        /// The four image paths are chosen by the sound processor model stored in settings at
        /// initial setup, not by what is currently connected.
        /// </summary>
        public string TrustedBondErrorImagePath => IconHelper.GetTrustedBondErrorImagePathForSoundProcessorModel(this.settingsService.InitialSoundProcessorModelSetup);

        public string ConnectErrorBluetoothImagePath => IconHelper.GetConnectErrorBluetoothImagePathForSoundProcessorModel(this.settingsService.InitialSoundProcessorModelSetup);

        public string ConnectErrorGeneralImagePath => IconHelper.GetConnectErrorGeneralImagePathForSoundProcessorModel(this.settingsService.InitialSoundProcessorModelSetup);

        public string RestartSoundProcessorImagePath => IconHelper.GetConnectRestartPromptImagePathForSoundProcessorModel(this.settingsService.InitialSoundProcessorModelSetup);

        /// <summary>
        /// The getter ANDs the stored flag with an Android platform check, so on iOS the button
        /// stays hidden whatever HandleBluetoothAndLocationPermissionsIfNeeded stores.
        /// </summary>
        public bool GoToAppSettingsButtonIsVisible
        {
            get => deviceSettings.Platform == PlatformType.Android && this.goToAppSettingsButtonIsVisible;
            private set
            {
                this.goToAppSettingsButtonIsVisible = value;
                this.RaisePropertyChanged(() => GoToAppSettingsButtonIsVisible);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                // Each command is created on its first read and cached in its field, so bindings
                // receive the same instance every time.
                return this.closeCommand ?? (this.closeCommand = new Xamarin.Forms.Command(this.Clear));
            }
        }

        /// <summary>
        /// Retry after a bond failure. Each press runs Restart, stops the current connection
        /// attempt and re-runs InitViewModel. iOS then reconnects using cached information. On
        /// Android the shared count decides. At 0 or 1 it sets pairingRequested, so the next elapse
        /// stays quiet, retries with cached detect info and increments the count. At 2 it resets
        /// the count to 0 and only restarts the 10 s timer, leaving the elapse handler to
        /// re-evaluate the state.
        /// </summary>
        public ICommand RetryTrustedBondCommand
        {
            get
            {
                return this.retryTrustedBondCommand ?? (this.retryTrustedBondCommand = new Xamarin.Forms.Command(
                    async () =>
                    {
                        this.Restart();
                        this.connectionService.StopConnect();
                        await this.InitViewModel();
                        if (this.deviceSettings.Platform == PlatformType.iOS)
                        {
                            await this.connectionService.Connect(true);
                        }
                        else
                        {
                            if (this.numberOfConnectRetries >= MAXIMUM_NUMBER_OF_CONNECT_RETRIES)
                            {
                                this.numberOfConnectRetries = 0;
                                this.RestartDiagnosticTimerSilently(DIAGNOSTIC_TIMOUT_DEFAULT_UNILATERAL_IN_MS);
                            }
                            else
                            {
                                this.numberOfConnectRetries += 1;
                                this.pairingRequested = true;
                                await this.connectionService.RetryConnectUsingCachedDetectInfo();
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Retry after a detection failure. On iOS, counts 0 and 1 reconnect with cached
        /// information and then increment; count 2 stops the attempt, runs a full Connect(false)
        /// and resets to 0. On Android the attempt is stopped first. Then either the count is 2 or
        /// the connection service has no arranged processors, which shows the restart-then-search
        /// screens for about 7 s and resets the count, or Connect(true) runs and the count
        /// increments. In every branch the count changes only after the awaited connect call
        /// returns.
        /// </summary>
        public ICommand RetryDetectionProcessCommand
        {
            get
            {
                return this.retryDetectionProcessCommand ?? (this.retryDetectionProcessCommand = new Xamarin.Forms.Command(
                    async () =>
                    {
                        this.StopDiagnosticTimerSilently();
                        this.Restart();
                        await this.InitViewModel();
                        if (this.deviceSettings.Platform == PlatformType.iOS)
                        {
                            if (this.numberOfConnectRetries >= MAXIMUM_NUMBER_OF_CONNECT_RETRIES)
                            {
                                this.connectionService.StopConnect();
                                await this.connectionService.Connect(false);
                                this.numberOfConnectRetries = 0;
                            }
                            else
                            {
                                await this.connectionService.Connect(true);
                                this.numberOfConnectRetries += 1;
                            }
                        }
                        else
                        {
                            this.connectionService.StopConnect();
                            if (this.numberOfConnectRetries >= MAXIMUM_NUMBER_OF_CONNECT_RETRIES ||
                                 !this.connectionService.HasArrangedSoundProcessors)
                            {
                                this.StopDiagnosticTimerSilently();
                                await this.SignalScanningForDeviceNeedForAndroid();
                                this.numberOfConnectRetries = 0;
                            }
                            else
                            {
                                await this.connectionService.Connect(true);
                                this.numberOfConnectRetries += 1;
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Clear runs before navigation, so all handlers are already detached while the screen is
        /// left. With neither serial number stored, navigation returns to the welcome root;
        /// otherwise it goes to the home view.
        /// </summary>
        public ICommand ExitGuidedConnectCommand
        {
            get
            {
                return this.exitGuidedConnectCommand ?? (this.exitGuidedConnectCommand = new Xamarin.Forms.Command(
                    async () =>
                    {
                        this.Clear();
                        if (string.IsNullOrEmpty(this.settingsService.SerialLeftSide) &&
                            string.IsNullOrEmpty(this.settingsService.SerialRightSide))
                        {
                            await this.NavigateGoToRoot(NavigationRoute.WelcomeView);
                        }
                        else
                        {
                            await this.NavigateTo(NavigationRoute.HomeView, false, true);
                        }
                    }));
            }
        }

        /// <summary>
        /// The command parameter is a text key, not a URL. The key is resolved through TextSource,
        /// and the resulting string is opened in the browser.
        /// </summary>
        public ICommand ShowMeHowTapCommand
        {
            get
            {
                return this.showMeHowTapCommand ?? (this.showMeHowTapCommand = new Xamarin.Forms.Command<string>(
                    async key => await BrowserHelper.OpenUrlAsync(TextSource.GetText(key))));
            }
        }

        /// <summary>
        /// Opens the app's system settings through a platform implementation found with
        /// Xamarin.Forms DependencyService. Its button shows on Android when Bluetooth permissions
        /// were not granted; see GoToAppSettingsButtonIsVisible.
        /// </summary>
        public ICommand GoToAppSettingsCommand
        {
            get
            {
                return this.goToAppSettingsCommand ?? (this.goToAppSettingsCommand = new Xamarin.Forms.Command(() =>
                {
                    DependencyService.Get<Core.Interfaces.IAppSettings>().Open();
                }));
            }
        }

        /// <summary>
        /// Every icon maps its live result through GetIconDependingOnState, where true gives a tick
        /// and false a cross. Whether a step is shown and whether it is still loading are exposed
        /// separately by the CheckEnabled and StatusCheckComplete flags.
        /// </summary>
        public string BluetoothStateIcon => this.GetIconDependingOnState(this.diagnostics.IsBluetoothEnabled());

        public string PairedStateRightIcon => this.GetIconDependingOnState(this.IsRightSoundProcessorPaired);

        public string PairedStateLeftIcon => this.GetIconDependingOnState(this.IsLeftSoundProcessorPaired);

        public string TrustedBondRightIcon => this.GetIconDependingOnState(this.IsTBondRightEstablished);

        public string TrustedBondLeftIcon => this.GetIconDependingOnState(this.IsTBondLeftEstablished);

        public string DetectedStateRightIcon => this.GetIconDependingOnState(this.IsRightSoundProcessorDetected);

        public string DetectedStateLeftIcon => this.GetIconDependingOnState(this.IsLeftSoundProcessorDetected);

        public string ConnectedStateRightIcon => this.GetIconDependingOnState(this.IsRightSoundProcessorConnected);

        public string ConnectedStateLeftIcon => this.GetIconDependingOnState(this.IsLeftSoundProcessorConnected);

        /// <summary>
        /// Marks every step finished on both sides. UpdateSoundProcessorConnectView calls it before
        /// showing a final result, and a failed or timed-out discovery attempt calls it too. In the
        /// second case the cascade in HandleSoundProcessorConnectionStates then starts with every
        /// step already complete.
        /// </summary>
        public void HideLoadingStatusForAllStates()
        {
            Log.Logger.Information("HideLoadingStatusForAllStates");
            this.IsPairedRightStateStatusCheckComplete = true;
            this.IsPairedLeftStateStatusCheckComplete = true;
            this.IsDetectRightStateStatusCheckComplete = true;
            this.IsDetectLeftStateStatusCheckComplete = true;
            this.IsConnectRightStateStatusCheckComplete = true;
            this.IsConnectLeftStateStatusCheckComplete = true;
            this.IsTBondRightStateStatusCheckComplete = true;
            this.IsTBondLeftStateStatusCheckComplete = true;
        }

        /// <summary>
        /// Android only. If the view last recorded Bluetooth as off but the adapter is now on, for
        /// example after it was enabled in system settings, the whole flow is reinitialised.
        /// </summary>
        private async void HandleAppEnteredForeground(object sender, EventArgs e)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android && IsBluetoothOn == false &&
                this.diagnostics.IsBluetoothEnabled())
            {
                await this.InitializeOnEnterOrBluetoothStateChange();
            }
        }

        /// <summary>
        /// Null-safe toggle. On System.Timers.Timer, setting Enabled to false has the same effect
        /// as Stop and setting it to true the same as Start.
        /// </summary>
        private void EnableDiagnosticTimer(bool value)
        {
            if (this.diagnosticTimer != null)
            {
                this.diagnosticTimer.Enabled = value;
            }
        }

        /// <summary>
        /// Uses the non-short-circuit &amp;, so both presence queries run. The result is true only
        /// when a left and a right processor are both present, because
        /// HasRightOrDefaultSoundProcessor with a left present reduces to "right present".
        /// </summary>
        private bool HasBilateralSoundProcessors() => this.HasLeftSoundProcessor & this.HasRightOrDefaultSoundProcessor;

        /// <summary>
        /// Resets all eight icon flags and all eight completion flags to false, returning the steps
        /// to their initial hidden state. Because of their setters, the bond completion flags stay
        /// true when no bond is required.
        /// </summary>
        private void HideDiagnosticStatusTicks()
        {
            Log.Logger.Information("HideDiagnosticStatusTicks");
            this.IsPairedRightStateCheckEnabled = false;
            this.IsPairedLeftStateCheckEnabled = false;
            this.IsDetectRightStateCheckEnabled = false;
            this.IsDetectLeftStateCheckEnabled = false;
            this.IsConnectRightStateCheckEnabled = false;
            this.IsConnectLeftStateCheckEnabled = false;
            this.IsTBondLeftStateCheckEnabled = false;
            this.IsTBondRightStateCheckEnabled = false;

            this.IsPairedRightStateStatusCheckComplete = false;
            this.IsPairedLeftStateStatusCheckComplete = false;
            this.IsDetectRightStateStatusCheckComplete = false;
            this.IsDetectLeftStateStatusCheckComplete = false;
            this.IsConnectRightStateStatusCheckComplete = false;
            this.IsConnectLeftStateStatusCheckComplete = false;
            this.IsTBondRightStateStatusCheckComplete = false;
            this.IsTBondLeftStateStatusCheckComplete = false;
        }

        /// <summary>
        /// The four UpdateStatusFor methods share one shape. Each logs its arguments, sets the
        /// per-side enabled flags, then sets the completion flags, and every setter raises its own
        /// PropertyChanged.
        /// </summary>
        private void UpdateStatusForPairedStates(bool pairedLeftStateEnabled, bool pairedRightStateEnabled, bool pairedLeftStateCompleted, bool pairedRightStateCompleted)
        {
            Log.Logger.Information($"UpdateStatusForPairedStates: " +
                                   $"{$"{nameof(pairedLeftStateEnabled)}:{pairedLeftStateEnabled}, "}" +
                                   $"{$"{nameof(pairedRightStateEnabled)}:{pairedRightStateEnabled}, "}" +
                                   $"{$"{nameof(pairedLeftStateCompleted)}:{pairedLeftStateCompleted}, "}" +
                                   $"{$"{nameof(pairedRightStateCompleted)}:{pairedRightStateCompleted},"}");

            this.IsPairedLeftStateCheckEnabled = pairedLeftStateEnabled;
            this.IsPairedRightStateCheckEnabled = pairedRightStateEnabled;

            this.IsPairedLeftStateStatusCheckComplete = pairedLeftStateCompleted;
            this.IsPairedRightStateStatusCheckComplete = pairedRightStateCompleted;
        }

        /// <summary>
        /// The log line also records the current bond-established flags, which this method does not
        /// change.
        /// </summary>
        private void UpdateStatusForTrustedBondStates(bool tbLeftStateEnabled, bool tbRightStateEnabled, bool tbLeftStateCompleted, bool tbRightStateCompleted)
        {
            Log.Logger.Information($"UpdateStatusForTrustedBondStates: " +
                                   $"{$"{nameof(tbLeftStateEnabled)}:{tbLeftStateEnabled}, "}" +
                                   $"{$"{nameof(tbRightStateEnabled)}:{tbRightStateEnabled}, "}" +
                                   $"{$"{nameof(tbLeftStateCompleted)}:{tbLeftStateCompleted}, "}" +
                                   $"{$"{nameof(tbRightStateCompleted)}:{tbRightStateCompleted},"}" +
                                   $"{$"{nameof(this.IsTBondLeftEstablished)}:{this.IsTBondLeftEstablished}, "}" +
                                   $"{$"{nameof(this.IsTBondRightEstablished)}:{this.IsTBondRightEstablished},"}");

            this.IsTBondLeftStateCheckEnabled = tbLeftStateEnabled;
            this.IsTBondRightStateCheckEnabled = tbRightStateEnabled;

            this.IsTBondLeftStateStatusCheckComplete = tbLeftStateCompleted;
            this.IsTBondRightStateStatusCheckComplete = tbRightStateCompleted;
        }

        private void UpdateStatusForDetectionStates(bool detectLeftStateEnabled, bool detectRightStateEnabled, bool detectLeftStateCompleted, bool detectRightStateCompleted)
        {
            Log.Logger.Information($"UpdateStatusForDetectionStates: " +
                                   $"{$"{nameof(detectLeftStateEnabled)}:{detectLeftStateEnabled}, "}" +
                                   $"{$"{nameof(detectRightStateEnabled)}:{detectRightStateEnabled}, "}" +
                                   $"{$"{nameof(detectLeftStateCompleted)}:{detectLeftStateCompleted}, "}" +
                                   $"{$"{nameof(detectRightStateCompleted)}:{detectRightStateCompleted},"}");

            this.IsDetectLeftStateCheckEnabled = detectLeftStateEnabled;
            this.IsDetectRightStateCheckEnabled = detectRightStateEnabled;

            this.IsDetectLeftStateStatusCheckComplete = detectLeftStateCompleted;
            this.IsDetectRightStateStatusCheckComplete = detectRightStateCompleted;
        }

        private void UpdateStatusForConnectionStates(bool connectLeftStateEnabled, bool connectRightStateEnabled, bool connectLeftStateCompleted, bool connectRightStateCompleted)
        {
            Log.Logger.Information($"UpdateStatusForConnectionStates: " +
                                   $"{$"{nameof(connectLeftStateEnabled)}:{connectLeftStateEnabled}, "}" +
                                   $"{$"{nameof(connectRightStateEnabled)}:{connectRightStateEnabled}, "}" +
                                   $"{$"{nameof(connectLeftStateCompleted)}:{connectLeftStateCompleted}, "}" +
                                   $"{$"{nameof(connectRightStateCompleted)}:{connectRightStateCompleted},"}");

            this.IsConnectLeftStateCheckEnabled = connectLeftStateEnabled;
            this.IsConnectRightStateCheckEnabled = connectRightStateEnabled;

            this.IsConnectLeftStateStatusCheckComplete = connectLeftStateCompleted;
            this.IsConnectRightStateStatusCheckComplete = connectRightStateCompleted;
        }

        /// <summary>
        /// A check with a side effect. When no trusted connection is needed, it marks both sides
        /// established and the bond step complete with its icons hidden, so later tests on the bond
        /// completion flags pass. It returns whether a bond is required.
        /// </summary>
        private bool RequiredTrustedConnectionStage()
        {
            if (!this.TrustedConnectionIsRequired)
            {
                this.IsTBondLeftEstablished = true;
                this.IsTBondRightEstablished = true;
                UpdateStatusForTrustedBondStates(LEFT_SP_STATUS_ICON_DISABLED, RIGHT_SP_STATUS_ICON_DISABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
            }

            return this.TrustedConnectionIsRequired;
        }

        /// <summary>
        /// Publishes the Bluetooth-off error, stops the timer while leaving its handler attached,
        /// and hides every step.
        /// </summary>
        private void ShowBluetoothOffView()
        {
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.BluetoothOfError });
            this.StopDiagnosticTimerSilently();
            this.HideDiagnosticStatusTicks();
        }

        /// <summary>
        /// Before the timer has elapsed (false), it only keeps the paired step loading on both
        /// sides. After it has elapsed (true), it stops the timer, resets and then finishes every
        /// step, shows both paired icons with the live paired state, and publishes the
        /// platform-specific not-paired view. Platforms other than iOS and Android get no message.
        /// It runs synchronously and returns a completed task.
        /// </summary>
        private Task ShowSoundProcessorNotPairedView(bool diagnosticTimerHasElapsed = false)
        {
            Log.Logger.Information($"{nameof(ShowSoundProcessorNotPairedView)} : {nameof(diagnosticTimerHasElapsed)}: {diagnosticTimerHasElapsed}");
            this.IsPairedLeftStateStatusCheckComplete = diagnosticTimerHasElapsed;
            this.IsPairedRightStateStatusCheckComplete = diagnosticTimerHasElapsed;

            if (diagnosticTimerHasElapsed)
            {
                this.StopDiagnosticTimerSilently();
                HideDiagnosticStatusTicks();
                HideLoadingStatusForAllStates();
                UpdateStatusForPairedStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
                this.IsLeftSoundProcessorPaired = this.diagnostics.IsSoundProcessorPairedOnSide(Side.Left);
                this.IsRightSoundProcessorPaired = this.diagnostics.IsSoundProcessorPairedOnSide(Side.Right);

                switch (this.deviceSettings.Platform)
                {
                    case PlatformType.iOS:
                        this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorNotPairedErroriOS });
                        break;

                    case PlatformType.Android:
                        this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorPairingFailed });
                        break;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Bond failure: publishes the error and stops the timer. It then shows the bond step on
        /// both sides as finished and hides the connection step as incomplete. Passing
        /// CHECK_COMPLETED in the enabled slots works because that constant is true.
        /// </summary>
        private void ShowTrustedBondFailedView()
        {
            Log.Logger.Information($"{nameof(ShowTrustedBondFailedView)}, HasArrangedSoundProcessor : {this.connectionService.HasArrangedSoundProcessors}");
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.TrustedBondFailedError });
            this.StopDiagnosticTimerSilently();
            UpdateStatusForTrustedBondStates(LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
            UpdateStatusForConnectionStates(LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
        }

        /// <summary>
        /// Publishes the detection error, then shows both the detection and the connection steps as
        /// finished with their live icons, and stops the timer.
        /// </summary>
        private void ShowSoundProcessorNotDetectedView()
        {
            Log.Logger.Information($"{nameof(ShowSoundProcessorNotDetectedView)}");
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorDetectError });
            UpdateStatusForDetectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
            UpdateStatusForConnectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
            this.StopDiagnosticTimerSilently();
        }

        /// <summary>
        /// Publishes the connection error, shows the connection step finished on both sides, and
        /// stops the timer.
        /// </summary>
        private void ShowSoundProcessorNotConnectedView()
        {
            Log.Logger.Information($"{nameof(ShowSoundProcessorNotConnectedView)}");
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorConnectionError });
            UpdateStatusForConnectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
            this.StopDiagnosticTimerSilently();
        }

        /// <summary>
        /// Shows the bond icons while keeping the current bond completion flags, so a step still
        /// loading stays loading. It then publishes the view that starts the bond procedure.
        /// </summary>
        private void ShowTrustedBondEstablishingView()
        {
            Log.Logger.Information($"{nameof(this.UpdateSoundProcessorDetectView)}, HasArrangedSoundProcessor : {this.connectionService.HasArrangedSoundProcessors}");
            UpdateStatusForTrustedBondStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, this.IsTBondLeftStateStatusCheckComplete, this.IsTBondRightStateStatusCheckComplete);
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.StartBondProcedure });
        }

        /// <summary>
        /// Bilateral setups need both sides recently detected, and unilateral setups need either
        /// side. On success the connection icons are shown but their completion flags are kept as
        /// they were, so a connect check still running keeps loading. On failure the not-detected
        /// view is shown, which also stops the timer.
        /// </summary>
        private void UpdateSoundProcessorDetectView()
        {
            Log.Logger.Information($"{nameof(this.UpdateSoundProcessorDetectView)}");

            if (this.HasBilateralSoundProcessors())
            {
                // Need to detect both sound processors in order to proceed
                if (this.diagnostics.IsSoundProcessorRecentlyDetectedOnSide(Side.Left) &&
                    this.diagnostics.IsSoundProcessorRecentlyDetectedOnSide(Side.Right))
                {
                    this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorDetectSuccess });
                    UpdateStatusForDetectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
                    UpdateStatusForConnectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, this.IsConnectLeftStateStatusCheckComplete, this.IsConnectRightStateStatusCheckComplete);
                }
                else
                {
                    ShowSoundProcessorNotDetectedView();
                }

                return;
            }

            // Unilateral case - need only one sound processor for success
            if (this.diagnostics.IsSoundProcessorRecentlyDetectedOnSide(Side.Left) ||
                this.diagnostics.IsSoundProcessorRecentlyDetectedOnSide(Side.Right))
            {
                this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorDetectSuccess });
                UpdateStatusForDetectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
                UpdateStatusForConnectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, this.IsConnectLeftStateStatusCheckComplete, this.IsConnectRightStateStatusCheckComplete);
            }
            else
            {
                ShowSoundProcessorNotDetectedView();
            }
        }

        /// <summary>
        /// Stops the timer and finishes every step first, so whatever is shown next is final. In a
        /// bilateral setup both sides must be connected. If only one is, the failure text is
        /// Description02, and if neither is, Description01. The else-if condition is the exact
        /// negation of the if condition, so it runs whenever the bilateral success test fails. In a
        /// unilateral setup either connected side is a success.
        /// </summary>
        private async Task UpdateSoundProcessorConnectView()
        {
            Log.Logger.Information($"{nameof(this.UpdateSoundProcessorConnectView)}");
            this.StopDiagnosticTimerSilently();
            this.HideLoadingStatusForAllStates();

            if (this.HasBilateralSoundProcessors())
            {
                // Need to connect both sound processors in order to proceed
                if (this.IsLeftSoundProcessorConnected && this.IsRightSoundProcessorConnected)
                {
                    this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorConnectionSuccess });
                    UpdateStatusForConnectionStates(LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
                    // The success path hands over to HandleTrustedBondSetupCompletedAsync, which
                    // navigates home only when IsOkAutoCloseAfterConnectComplete also agrees.
                    await this.HandleTrustedBondSetupCompletedAsync();
                }
                else if(!this.IsLeftSoundProcessorConnected || !this.IsRightSoundProcessorConnected)
                {
                    this.ConnectionFailedText = this.IsLeftSoundProcessorConnected || this.IsRightSoundProcessorConnected
                                              ? TextSource.GetText("GuidedConnect.Detected.Description02")
                                              : TextSource.GetText("GuidedConnect.Detected.Description01");

                    ShowSoundProcessorNotConnectedView();
                }
            }
            else
            {
                // Unilateral case - need only one sound processor
                if (this.IsLeftSoundProcessorConnected || this.IsRightSoundProcessorConnected)
                {
                    this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorConnectionSuccess });
                    UpdateStatusForConnectionStates(LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
                    await this.HandleTrustedBondSetupCompletedAsync();
                }
                else
                {
                    ShowSoundProcessorNotConnectedView();
                }
            }
        }

        /// <summary>
        /// Core evaluation, run after a timer elapse or a failed discovery attempt; both of those
        /// callers pass true. It advances the completion flags, refreshes live state, then walks
        /// paired, bond, detected and connected, acting on the first step that applies.
        /// diagnostics.HasArrangedSoundProcessors chooses between two paths. On the arranged path
        /// the bond step is skipped when it is not required. On the other path a required bond may
        /// be started or reported as failed. With nothing paired, it falls back to
        /// ShowSoundProcessorNotPairedView.
        /// </summary>
        private async Task HandleSoundProcessorConnectionStates(bool diagnosticTimerHasElapsed = false)
        {
            // On an elapse, completion moves one step down the chain: connect and detect copy the
            // bond flag, bond copies paired (only when the connection service reports arranged
            // processors), and paired becomes true. Tracing from all false with arrangement and a
            // required bond: the first elapse sets paired, the second sets bond, the third sets
            // detect and connect. With no bond required the bond flags are already true, so detect
            // and connect complete on the first elapse.
            if (diagnosticTimerHasElapsed)
            {
                this.IsConnectLeftStateStatusCheckComplete = this.IsTBondLeftStateStatusCheckComplete;
                this.IsConnectRightStateStatusCheckComplete = this.IsTBondRightStateStatusCheckComplete;
                this.IsDetectLeftStateStatusCheckComplete = this.IsTBondLeftStateStatusCheckComplete;
                this.IsDetectRightStateStatusCheckComplete = this.IsTBondRightStateStatusCheckComplete;

                if (this.connectionService.HasArrangedSoundProcessors)
                {
                    this.IsTBondLeftStateStatusCheckComplete = this.IsPairedLeftStateStatusCheckComplete;
                    this.IsTBondRightStateStatusCheckComplete = this.IsPairedRightStateStatusCheckComplete;
                }

                this.IsPairedLeftStateStatusCheckComplete = LEFT_SP_STATUS_CHECK_COMPLETED;
                this.IsPairedRightStateStatusCheckComplete = RIGHT_SP_STATUS_CHECK_COMPLETED;
            }

            this.IsRightSoundProcessorPaired = this.diagnostics.IsSoundProcessorPairedOnSide(Side.Right);
            this.IsLeftSoundProcessorPaired = this.diagnostics.IsSoundProcessorPairedOnSide(Side.Left);

            // Both sides read the same single stage from the bond service, so they are always
            // marked established together.
            this.IsTBondLeftEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;
            this.IsTBondRightEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;

            this.IsLeftSoundProcessorDetected = this.diagnostics.IsSoundProcessorRecentlyDetectedOnSide(Side.Left);
            this.IsRightSoundProcessorDetected = this.diagnostics.IsSoundProcessorRecentlyDetectedOnSide(Side.Right);

            this.IsLeftSoundProcessorConnected = this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Left);
            this.IsRightSoundProcessorConnected = this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Right);

            Log.Logger.Information($"{nameof(this.HandleSoundProcessorConnectionStates)} : {nameof(diagnosticTimerHasElapsed)}: {diagnosticTimerHasElapsed}, " +
                                   $"HasArrangedSP : {this.connectionService.HasArrangedSoundProcessors}, " +
                                   $"L: {this.diagnostics.IsSoundProcessorPresentOnSide(Side.Left)}, " +
                                   $"R: {this.diagnostics.IsSoundProcessorPresentOnSide(Side.Right)}, " +
                                   $"Bilateral: {this.HasBilateralSoundProcessors()}, " +
                                   $"\n\tPaired  L: {this.IsLeftSoundProcessorPaired}, R: {this.IsRightSoundProcessorPaired}, CheckStatus L: {this.IsPairedLeftStateStatusCheckComplete} + R: {this.IsPairedRightStateStatusCheckComplete}, " +
                                   $"\n\tTBState : {this.trustedBondService.CurrentStage}, CheckStatus: R {this.IsTBondRightStateStatusCheckComplete}, L:{this.IsTBondLeftStateStatusCheckComplete}, " +
                                   $"\n\tDetect  L: {this.IsLeftSoundProcessorDetected}, R: {this.IsRightSoundProcessorDetected}, CheckStatus L: {this.IsDetectLeftStateStatusCheckComplete} + R: {this.IsDetectRightStateStatusCheckComplete}, " +
                                   $"\n\tConnect L: {this.IsLeftSoundProcessorConnected}, R: {this.IsRightSoundProcessorConnected}, CheckStatus L: {this.IsConnectLeftStateStatusCheckComplete} + R: {this.IsConnectRightStateStatusCheckComplete}, ");

            // Any paired side is enough to continue. The paired icons are then shown for both
            // sides.
            if (this.IsRightSoundProcessorPaired || this.IsLeftSoundProcessorPaired)
            {
                UpdateStatusForPairedStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, this.IsTBondLeftStateStatusCheckComplete, this.IsPairedRightStateStatusCheckComplete);
                // The arranged path tests the diagnostics property, while the cascade above tests
                // the connection service's property of the same name; the two are read
                // independently.
                if (this.diagnostics.HasArrangedSoundProcessors)
                {
                    if ((this.IsPairedLeftStateStatusCheckComplete || this.IsPairedRightStateStatusCheckComplete) &&
                        (this.IsLeftSoundProcessorPaired || this.IsRightSoundProcessorPaired))
                    {
                        UpdateStatusForTrustedBondStates(this.IsLeftSoundProcessorPaired, this.IsRightSoundProcessorPaired, this.IsTBondLeftStateStatusCheckComplete, this.IsTBondRightStateStatusCheckComplete);
                        UpdateStatusForDetectionStates(this.IsLeftSoundProcessorPaired, this.IsRightSoundProcessorPaired, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
                        // When a bond is needed, the establishing view is shown. When it is not,
                        // this call has just marked the bond step complete, so the next test
                        // passes and detection is evaluated in the same run.
                        if (this.RequiredTrustedConnectionStage())
                        {
                            this.ShowTrustedBondEstablishingView();
                        }

                        // A finished bond step on either side counts as established for both.
                        // Detection is then shown, and the connect view is judged only once a
                        // connect check has finished and a side is detected. With the cascade,
                        // that happens on a later elapse.
                        if (this.IsTBondLeftStateStatusCheckComplete || this.IsTBondRightStateStatusCheckComplete)
                        {
                            this.IsTBondLeftEstablished = true;
                            this.IsTBondRightEstablished = true;
                            this.UpdateSoundProcessorDetectView();

                            if ((this.IsConnectRightStateStatusCheckComplete || this.IsConnectLeftStateStatusCheckComplete) &&
                                (this.IsLeftSoundProcessorDetected || this.IsRightSoundProcessorDetected))
                            {
                                await this.UpdateSoundProcessorConnectView();
                            }
                        }
                    }
                }
                else
                {
                    // Non-arranged path, taken only after a paired check has finished. If a bond
                    // is required, a failed bond stage with a finished bond step shows the
                    // not-detected view; otherwise the bond-required view is started. If no bond
                    // is required, detection and possibly connection are evaluated, and the method
                    // returns without running the trailing block.
                    if (this.IsPairedLeftStateStatusCheckComplete || this.IsPairedRightStateStatusCheckComplete)
                    {
                        if (!this.diagnostics.HasArrangedSoundProcessors)
                        {
                            if (this.RequiredTrustedConnectionStage())
                            {
                                ShowTrustedBondEstablishingView();
                                if (this.trustedBondService.CurrentStage == TrustedBondStage.Failed &&
                                    (this.IsTBondLeftStateStatusCheckComplete || this.IsTBondRightStateStatusCheckComplete))
                                {
                                    this.ShowSoundProcessorNotDetectedView();
                                }
                                else if (!this.IsTBondLeftEstablished && !this.IsTBondLeftEstablished)
                                {
                                    this.HandleTrustedBondProcedure();
                                }
                            }
                            else
                            {
                                // Not arranged, so consisting of no trusted bond step
                                UpdateSoundProcessorDetectView();
                                if ((this.IsConnectRightStateStatusCheckComplete || this.IsConnectLeftStateStatusCheckComplete) &&
                                    (this.IsLeftSoundProcessorDetected || this.IsRightSoundProcessorDetected))
                                {
                                    await this.UpdateSoundProcessorConnectView();
                                }

                                return;
                            }
                        }
                    }
                }

                // Trailing block for the non-arranged path once a bond step has finished. It
                // refreshes the bond and detection icons, then either reports the bond failure
                // when a bond is required or evaluates detection and connection.
                if ((this.IsTBondLeftStateStatusCheckComplete || this.IsTBondRightStateStatusCheckComplete) && !this.diagnostics.HasArrangedSoundProcessors)
                {
                    UpdateStatusForTrustedBondStates(this.IsLeftSoundProcessorPaired, this.IsRightSoundProcessorPaired, this.IsTBondLeftStateStatusCheckComplete, this.IsTBondRightStateStatusCheckComplete);
                    UpdateStatusForDetectionStates(this.IsLeftSoundProcessorPaired, this.IsRightSoundProcessorPaired, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
                    if (this.trustedBondService.CurrentStage == TrustedBondStage.Failed && this.TrustedConnectionIsRequired)
                    {
                        this.ShowTrustedBondFailedView();
                    }
                    else
                    {
                        this.UpdateSoundProcessorDetectView();
                        if ((this.IsConnectRightStateStatusCheckComplete || this.IsConnectLeftStateStatusCheckComplete) &&
                            (this.IsLeftSoundProcessorDetected || this.IsRightSoundProcessorDetected))
                        {
                            await this.UpdateSoundProcessorConnectView();
                        }
                    }
                }
            }
            else
            {
                await this.ShowSoundProcessorNotPairedView(diagnosticTimerHasElapsed);
            }
        }

        /// <summary>
        /// Restart-then-search sequence, which returns at once in demo mode. Otherwise it stops the
        /// connection attempt and resets the steps with the paired icons shown and loading. It
        /// stops the timer and detaches its handler, so no elapse interrupts the screens. It clears
        /// the view with None, shows the restart prompt, waits 7 s and then shows the pairing
        /// search screen. Nothing here re-attaches the timer handler;
        /// RestartDiagnosticTimerSilently or a reinitialisation does that later.
        /// </summary>
        private async Task SignalScanningForDeviceNeedForAndroid()
        {
            Log.Logger.Information($"{nameof(this.SignalScanningForDeviceNeedForAndroid)}");
            if (this.settingsService.DemoMode)
            {
                return;
            }

            this.connectionService.StopConnect();
            this.HideDiagnosticStatusTicks();
            UpdateStatusForPairedStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
            this.StopDiagnosticTimerSilently();
            this.diagnosticTimer.Elapsed -= this.HandleDiagnosticTimerElapsed;
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.None });
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorNeedsRestartToDetectAndroid });
            await Task.Delay(PAUSE_BETWEEN_RESTART_AND_SEARCH_FOR_SP_SCREENS);
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorPairingAndroid });
        }

        /// <summary>
        /// Publishing None removes whichever error or status view is currently shown.
        /// </summary>
        private void RemoveAllErrorViews()
        {
            Log.Logger.Information($"{nameof(this.RemoveAllErrorViews)}");
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.None });
        }

        /// <summary>
        /// Returns the icon resource name: true gives the green tick and false the red cross.
        /// </summary>
        private string GetIconDependingOnState(bool stateIsOk) => stateIsOk ? "green_tick_sml" : "red_cross";

        /// <summary>
        /// Re-runs the whole flow from the Bluetooth step; it is called by the adapter-change and
        /// foreground handlers. Two guards apply. The flag drops calls that arrive while another
        /// run has already set it, and the static lock queues the remaining calls. The finally
        /// block clears the flag, including after the Bluetooth-off early return and after an
        /// exception. Exceptions are reported through the tracking service with a flattened text
        /// attachment instead of being rethrown.
        /// </summary>
        private async Task InitializeOnEnterOrBluetoothStateChange()
        {
            if (this.initializingOnEnterOrBluetoothStateChange)
            {
                return;
            }

            using (await lockObjectInitializeOnEnterOrBluetoothStateChange.LockAsync())
            {
                try
                {
                    // Check for duplicated event handlers, prevent more than one being active at anytime
                    this.applicationActivityService.AppEnteredForeground -= this.HandleAppEnteredForeground;
                    this.applicationActivityService.AppEnteredForeground += this.HandleAppEnteredForeground;

                    // Check for duplicated event handlers, prevent more than one being active at anytime
                    if (this.connectionStatusToken != null)
                    {
                        this.messenger.Unsubscribe<ConnectStatusMessage>(this.connectionStatusToken);
                    }

                    // SubscribeOnMainThread delivers ConnectStatusMessage on the UI thread. The
                    // previous token is released first, so repeated runs keep a single
                    // subscription.
                    this.connectionStatusToken = this.messenger.SubscribeOnMainThread<ConnectStatusMessage>(this.HandleSoundProcessorConnectStatusChanged);

                    Log.Logger.Information($"{nameof(this.InitializeOnEnterOrBluetoothStateChange)}");
                    // The flag is set only after the resubscriptions above. Calls arriving before
                    // this point wait on the lock rather than returning early.
                    this.initializingOnEnterOrBluetoothStateChange = true;
                    // Permissions are handled before the adapter check, so an Android request to
                    // turn Bluetooth on can happen first. The check below reads the adapter state
                    // as it is after that request returns.
                    await this.HandleBluetoothAndLocationPermissionsIfNeeded();
                    this.HideDiagnosticStatusTicks();

                    // Handle Bluetooth OFF
                    if (!this.diagnostics.IsBluetoothEnabled())
                    {
                        // The off path ends with return; the finally block below still clears the
                        // re-entry flag.
                        this.IsBluetoothOn = false;
                        this.StopDiagnosticTimerSilently();
                        this.ShowBluetoothOffView();
                        return;
                    }

                    this.IsBluetoothOn = true;
                    // Detaching before attaching means this run adds no extra Elapsed
                    // subscription.
                    this.diagnosticTimer.Elapsed -= this.HandleDiagnosticTimerElapsed;
                    this.diagnosticTimer.Elapsed += this.HandleDiagnosticTimerElapsed;
                    this.RemoveAllErrorViews();
                    // Paired icons are shown for each present side, with the right shown by
                    // default when neither is present, and both start loading. The timer then
                    // starts with whatever interval it currently has.
                    UpdateStatusForPairedStates(this.HasLeftSoundProcessor, this.HasRightOrDefaultSoundProcessor, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
                    this.diagnosticTimer.Start();
                    this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorPairingProgress });
                    // Without arranged processors there is no known device to reconnect to.
                    // Android shows the restart-then-search screens, and other platforms stop the
                    // current attempt and start a full connect without cached information.
                    if (!this.diagnostics.HasArrangedSoundProcessors)
                    {
                        if (this.deviceSettings.Platform == PlatformType.Android)
                        {
                            await this.SignalScanningForDeviceNeedForAndroid();
                        }
                        else
                        {
                            this.connectionService.StopConnect();
                            await this.connectionService.Connect(useCachedSpInfoForFasterConnection: false);
                        }
                    }
                }
                catch(Exception exception)
                {
                    // The tracking dictionary carries the exception message, or an empty string
                    // when it is null, plus a fixed label for where the failure happened.
                    var dictionary = new Dictionary<string, string>
                    {
                        {"Failed to process Bluetooth state changed event:", exception.Message ?? ""},
                        {"Where", "GuidedConnectViewModel: InitializeOnEnterOrBluetoothStateChange"},
                    };

                    this.exceptionTrackingService.TrackException(
                        exception,
                        dictionary,
                        ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(exception), "Exception.txt"));
                }
                finally
                {
                    this.initializingOnEnterOrBluetoothStateChange = false;
                }
            }
        }

        /// <summary>
        /// Runs only where IAndroidPermissionService is registered; elsewhere it does nothing.
        /// Missing Bluetooth permissions are requested first. If permissions are already granted
        /// but the adapter is off, a turn-on request is made instead. The settings button
        /// visibility follows the grant state read after the request. Unless the
        /// IsReleaseVersionToChina setting is true, location permission is requested while in use,
        /// and once granted, location updates are started.
        /// </summary>
        private async Task HandleBluetoothAndLocationPermissionsIfNeeded()
        {
            if (Mvx.IoCProvider.TryResolve(typeof(IAndroidPermissionService), out var androidPermissionResolver))
            {
                var androidPermissionService = (IAndroidPermissionService)androidPermissionResolver;

                if (!androidPermissionService.BluetoothPermissionsGranted)
                {
                    await androidPermissionService.RequestBluetoothPermissionsIfNeeded(this.OnShowPermission, this.OnPermissionRefused);
                }
                else if (!this.diagnostics.IsBluetoothEnabled())
                {
                    androidPermissionService.RequestTurnOnBluetoothPermission();
                }

                this.GoToAppSettingsButtonIsVisible = !androidPermissionService.BluetoothPermissionsGranted;

                if (!this.settingsService.IsReleaseVersionToChina)
                {
                    if (await Mvx.IoCProvider.Resolve<IPermissionService>().RequestLocationPermissionsWhenInUseIfNeeded(
                        this.OnShowPermission, this.OnPermissionRefused))
                    {
                        var locationManagerService = Mvx.IoCProvider.Resolve<ILocationManagerService>();
                        // StartNew with an async lambda returns a Task<Task>. Awaiting it waits
                        // only until the lambda reaches its first await, so the location updates
                        // continue without being awaited here.
                        await Task.Factory.StartNew(async() =>
                        {
                            await locationManagerService.RequestLocationUpdates();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns the base Bluetooth-off text. When the Android permission service exists and
        /// permissions are not granted, a second line is added from a key that depends on the
        /// Android version. An empty key leaves the base text unchanged.
        /// </summary>
        private string GetAndroidBluetoothOfText()
        {
            var text = this.TextSource.GetText("GuidedConnect.Bluetooth.Description01");

            var androidSpecificTranslationKey = string.Empty;

            if (Mvx.IoCProvider.TryResolve(typeof(IAndroidPermissionService), out var androidPermissionResolver))
            {
                var androidPermissionService = (IAndroidPermissionService)androidPermissionResolver;

                if (!androidPermissionService.BluetoothPermissionsGranted)
                {
                    androidSpecificTranslationKey = androidPermissionService.GetBluetoothPermissionDeniedTranslationKeyDependingOnAndroidVersion();
                }
            }

            if (!string.IsNullOrEmpty(androidSpecificTranslationKey))
            {
                return text + Environment.NewLine + TextSource.GetText(androidSpecificTranslationKey);
            }

            return text;
        }

        /// <summary>
        /// Bond needed. It raises TrustedConnectionIsRequired and hides and resets the detection
        /// and connection steps. On Android both sides are marked paired, and on other platforms
        /// each side's paired flag follows presence. It then stops the timer and shows the
        /// bond-required view.
        /// </summary>
        private void HandleTrustedBondRequired(object sender, EventArgs e)
        {
            // Here the diagnostics event Required tells us that there is a need for a Trusted Bond Connection
            Log.Logger.Information($"Event fired: {nameof(this.HandleTrustedBondRequired)}");
            this.RaisePropertyChanged(() => this.TrustedConnectionIsRequired);
            UpdateStatusForConnectionStates(LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
            UpdateStatusForDetectionStates(LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);

            if (this.deviceSettings.Platform == PlatformType.Android)
            {
                this.IsLeftSoundProcessorPaired = LEFT_SP_STATUS_CHECK_COMPLETED;
                this.IsRightSoundProcessorPaired = RIGHT_SP_STATUS_CHECK_COMPLETED;
            }
            else
            {
                this.IsLeftSoundProcessorPaired = this.diagnostics.IsSoundProcessorPresentOnSide(Side.Left);
                this.IsRightSoundProcessorPaired = this.diagnostics.IsSoundProcessorPresentOnSide(Side.Right);
            }

            this.StopDiagnosticTimerSilently();
            this.HandleTrustedBondProcedure();
        }

        /// <summary>
        /// Event overload from the bond service. It reuses HandleTrustedBondProcedure, so the
        /// paired step shows as finished and the bond step as loading.
        /// </summary>
        private void HandleTrustedBondStateChanged(object sender, EventArgs e)
        {
            // Here the trusted bond state has transitioned and the pairing process must be restarted
            Log.Logger.Information($"Event fired: {nameof(this.HandleTrustedBondStateChanged)}");
            this.HandleTrustedBondProcedure();
        }

        /// <summary>
        /// Restarts the countdown from the full interval, re-creating the timer if Clear has nulled
        /// it. Stop followed by Start resets the count, and the Elapsed detach and attach keeps one
        /// handler. Because the default is 10000 ms, a caller without an argument replaces a longer
        /// discovery interval. For example, a 12000 ms bilateral interval becomes 10000 ms after
        /// the next state change. As a debounce, events at 0 s and 4 s lead to an elapse at 14 s.
        /// </summary>
        private void RestartDiagnosticTimerSilently(int interval = DIAGNOSTIC_TIMOUT_DEFAULT_UNILATERAL_IN_MS)
        {
            Log.Logger.Information($"{nameof(this.RestartDiagnosticTimerSilently)}");
            if (this.diagnosticTimer == null)
            {
                this.diagnosticTimer = new Timer();
            }

            this.diagnosticTimer.Interval = interval;
            this.EnableDiagnosticTimer(true);
            this.diagnosticTimer.Elapsed -= this.HandleDiagnosticTimerElapsed;
            this.diagnosticTimer.Stop();
            this.diagnosticTimer.Elapsed += this.HandleDiagnosticTimerElapsed;
            this.diagnosticTimer.Start();
        }

        /// <summary>
        /// Unlike StopDiagnosticTimerSilently, this leaves the handler detached. Later Starts then
        /// trigger no evaluation until something re-attaches it.
        /// </summary>
        private void StopDiagnosticTimerSilentlyAndUnsubscribeTimerEvents()
        {
            if (this.diagnosticTimer != null)
            {
                this.StopDiagnosticTimerSilently();
                this.diagnosticTimer.Elapsed -= this.HandleDiagnosticTimerElapsed;
            }
        }

        /// <summary>
        /// Stops the timer but keeps HandleDiagnosticTimerElapsed attached: it is detached before
        /// Stop and re-attached after, ready for the next Start. If no handler was attached, this
        /// call attaches one.
        /// </summary>
        private void StopDiagnosticTimerSilently()
        {
            Log.Logger.Information($"{nameof(this.StopDiagnosticTimerSilently)}");
            if (this.diagnosticTimer != null)
            {
                this.EnableDiagnosticTimer(false);
                this.diagnosticTimer.Elapsed -= this.HandleDiagnosticTimerElapsed;
                this.diagnosticTimer.Stop();
                this.diagnosticTimer.Elapsed += this.HandleDiagnosticTimerElapsed;
            }
        }

        #region Trusted Bond Setup

        /// <summary>
        /// Publishes the bond-required view, shows the paired step finished on both sides, and
        /// shows the bond step loading.
        /// </summary>
        private void HandleTrustedBondProcedure()
        {
            Log.Logger.Information($"{nameof(this.HandleTrustedBondProcedure)}");
            this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.TrustedBondRequired });
            UpdateStatusForPairedStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
            UpdateStatusForTrustedBondStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
        }

        /// <summary>
        /// When a bond is required, the established flags are refreshed from the service stage;
        /// when it is not, RequiredTrustedConnectionStage has already set them. In both cases the
        /// 10 s timer is restarted, so the next elapse evaluates the following steps.
        /// </summary>
        private void HandleTrustedBondSetupCompleted(object sender, EventArgs e)
        {
            Log.Logger.Information($"{nameof(this.HandleTrustedBondSetupCompleted)}");

            if (this.RequiredTrustedConnectionStage())
            {
                this.IsTBondRightEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;
                this.IsTBondLeftEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;
            }

            this.RestartDiagnosticTimerSilently();
        }

        #endregion

        /// <summary>
        /// Paired and Detected state changes refresh the bond flags and restart the 10 s timer, so
        /// evaluation waits until events have been quiet for one interval. Other states are
        /// ignored. With Bluetooth off, the off view is shown instead. Although declared async
        /// void, it contains no await and runs synchronously.
        /// </summary>
        private async void HandleSoundProcessorStateChanged(object sender, SoundProcessorStateChangedEventArgs e)
        {
            Log.Logger.Information($"{nameof(this.HandleSoundProcessorStateChanged)}, State:{e.State}, Side: {e.Side}");
            if (this.diagnostics.IsBluetoothEnabled())
            {
                if (e.State == SoundProcessorState.Paired || e.State == SoundProcessorState.Detected)
                {
                    if (this.RequiredTrustedConnectionStage())
                    {
                        this.IsTBondRightEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;
                        this.IsTBondLeftEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;
                    }

                    this.RestartDiagnosticTimerSilently();
                }
            }
            else
            {
                this.ShowBluetoothOffView();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no SynchronizingObject
        /// is set, and none is set here, so property changes from this path are raised off the UI
        /// thread. AutoReset keeps its default of true, so the handler fires once per interval
        /// until the timer is stopped.
        /// </summary>
        private async void HandleDiagnosticTimerElapsed(object sender, EventArgs e)
        {
            Log.Logger.Information($"Event fired: {nameof(this.HandleDiagnosticTimerElapsed)}");
            this.IsLeftSoundProcessorPaired = this.diagnostics.IsSoundProcessorPairedOnSide(Side.Left);
            this.IsRightSoundProcessorPaired = this.diagnostics.IsSoundProcessorPairedOnSide(Side.Right);

            // With no arranged processors and nothing paired there are three outcomes. With no
            // paired-state information and no pairing requested, the restart-then-search screens
            // are shown and the timer is then detached. With pairing requested, the timer is
            // stopped and detached, leaving the bond messages to drive the flow. Otherwise the
            // not-paired error is shown.
            if (!this.diagnostics.HasArrangedSoundProcessors && !this.IsRightSoundProcessorPaired && !this.IsLeftSoundProcessorPaired)
            {
                if (!this.diagnostics.HasInformationAboutPairedState() && !this.pairingRequested)
                {
                    await this.SignalScanningForDeviceNeedForAndroid();
                    this.StopDiagnosticTimerSilentlyAndUnsubscribeTimerEvents();
                }
                else if (this.pairingRequested)
                {
                    this.StopDiagnosticTimerSilentlyAndUnsubscribeTimerEvents();
                }
                else
                {
                    await this.ShowSoundProcessorNotPairedView(diagnosticTimerHasElapsed: true);
                }
            }
            else
            {
                await this.HandleSoundProcessorConnectionStates(diagnosticTimerHasElapsed: true);
            }
        }

        /// <summary>
        /// Closes the screen only when IsOkAutoCloseAfterConnectComplete agrees; otherwise the
        /// screen stays as it is. It ticks off the connected side and waits 300 ms before Clear, so
        /// the ticks are on screen briefly. It then marks the view as clearable, sets
        /// ApplicationStartCount to 1 and navigates home.
        /// </summary>
        private async Task HandleTrustedBondSetupCompletedAsync()
        {
            if (this.IsOkAutoCloseAfterConnectComplete())
            {
                this.CheckSoundProcessorsStateAndTickOffIfConnected();
                await Task.Delay(300);
                this.Clear();
                this.IsOkToClearOnViewDisappear = true;
                this.settingsService.ApplicationStartCount = 1;
                await this.NavigateTo(NavigationRoute.HomeView);
            }
        }

        /// <summary>
        /// Sets the timeout for this discovery attempt, then restarts the timer. The family tested
        /// first uses 25000 ms when bilateral and 15000 ms otherwise. Every other family uses 12000
        /// ms when bilateral and keeps the 10000 ms default when unilateral.
        /// </summary>
        private void HandleDiscoveryAttemptTrigger(object sender, DiscoveryAttemptEventArgs discoveryAttemptEventArgs)
        {
            Log.Logger.Information($"Event fired: {nameof(this.HandleDiscoveryAttemptTrigger)}");
            var interval = DIAGNOSTIC_TIMOUT_DEFAULT_UNILATERAL_IN_MS;

            if (discoveryAttemptEventArgs.SoundProcessorFamily == SoundProcessorFamily.BAHA5)
            {
                interval = discoveryAttemptEventArgs.Configuration ==
                           DiagnosticConfiguration.Bilateral
                    ? DIAGNOSTIC_TIMOUT_BAHA5_BILATERAL_IN_MS
                    : DIAGNOSTIC_TIMOUT_BAHA5_UNILATERAL_IN_MS;
            }
            else
            {
                if (discoveryAttemptEventArgs.Configuration == DiagnosticConfiguration.Bilateral)
                {
                    interval = DIAGNOSTIC_TIMOUT_DEFAULT_BILATERAL_IN_MS;
                }
            }

            this.RestartDiagnosticTimerSilently(interval);
        }

        /// <summary>
        /// Discovery gave up. It stops the timer and finishes every step, then evaluates with the
        /// elapsed flag set. Since every completion flag is already true, the cascade leaves them
        /// true and the result view is chosen immediately.
        /// </summary>
        private async void HandleDiscoveryAttemptFailedOrTimedOut(object sender, EventArgs e)
        {
            Log.Logger.Information($"Event fired: {nameof(this.HandleDiscoveryAttemptFailedOrTimedOut)}");
            this.StopDiagnosticTimerSilently();
            this.HideLoadingStatusForAllStates();
            await this.HandleSoundProcessorConnectionStates(true);
        }

        /// <summary>
        /// Refreshes the live detect and connect flags for one side only, preferring the right
        /// side, and does nothing when neither is connected. Both helper functions mark the
        /// detection and connection steps shown and finished on both sides.
        /// </summary>
        private void CheckSoundProcessorsStateAndTickOffIfConnected()
        {
            void TickOffRightSide()
            {
                this.IsRightSoundProcessorDetected = this.diagnostics.IsSoundProcessorRecentlyDetectedOnSide(Side.Right);
                this.IsRightSoundProcessorConnected = this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Right);
                UpdateStatusForDetectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
                UpdateStatusForConnectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
            }

            void TickOffLeftSide()
            {
                this.IsLeftSoundProcessorDetected = this.diagnostics.IsSoundProcessorRecentlyDetectedOnSide(Side.Left);
                this.IsLeftSoundProcessorConnected = this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Left);
                UpdateStatusForDetectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
                UpdateStatusForConnectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
            }

            if (this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Right))
            {
                TickOffRightSide();
            }
            else if (this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Left))
            {
                TickOffLeftSide();
            }
        }

        /// <summary>
        /// Adapter changes are queued rather than handled inline. HandleBluetoothOnOffEvent takes
        /// the queued event type and forwards it to the async overload.
        /// </summary>
        private void HandleBluetoothStateChanged(object sender, EventArgs e)
        {
            Log.Logger.Information($"Event fired: {nameof(this.HandleBluetoothStateChanged)}");
            this.bluetoothQueue?.Enqueue(new BluetoothOnOffEvent());
        }

        private async void HandleBluetoothOnOffEvent(BluetoothOnOffEvent bluetoothOnOffEvent)
        {
            await this.HandleBluetoothStateChanged();
        }

        /// <summary>
        /// With the adapter on, error views are removed and the timer stopped before
        /// reinitialisation starts it again. With the adapter off, reinitialisation alone shows the
        /// off view.
        /// </summary>
        private async Task HandleBluetoothStateChanged()
        {
            if (this.diagnostics.IsBluetoothEnabled())
            {
                this.RemoveAllErrorViews();
                this.StopDiagnosticTimerSilently();
            }

            await this.InitializeOnEnterOrBluetoothStateChange();
        }

        /// <summary>
        /// Messenger overload for bond phases. The ShouldStart phases set pairingRequested, so a
        /// timer elapse stays quiet, and show the bond step loading. Started, BootRequested and
        /// Establishing also show loading and stop the timer, so no elapse judges a bond still in
        /// progress. Established ticks the bond step, resets detection and connection to loading,
        /// and restarts the 10 s timer. Failed shows the failure view. Any other phase is ignored.
        /// </summary>
        private void HandleTrustedBondStateChanged(TrustedBondStageMessage trustedBondStageMessage)
        {
            Log.Logger.Information($"{nameof(HandleTrustedBondStateChanged)}, Phase: {trustedBondStageMessage.TrustedBondPhase}, currentStage:{this.trustedBondService.CurrentStage}");
            switch (trustedBondStageMessage.TrustedBondPhase)
            {
                case TrustedBondPhase.ShouldStart:
                case TrustedBondPhase.ShouldStartBilateral:
                    this.pairingRequested = true;
                    UpdateStatusForTrustedBondStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
                    break;

                case TrustedBondPhase.Started:
                case TrustedBondPhase.BootRequested:
                case TrustedBondPhase.Establishing:
                    UpdateStatusForTrustedBondStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
                    this.StopDiagnosticTimerSilently();
                    break;

                case TrustedBondPhase.Established:
                    this.IsTBondLeftEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;
                    this.IsTBondRightEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;
                    UpdateStatusForTrustedBondStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
                    UpdateStatusForDetectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
                    UpdateStatusForConnectionStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_INCOMPLETE, RIGHT_SP_STATUS_CHECK_INCOMPLETE);
                    this.RestartDiagnosticTimerSilently();
                    break;

                case TrustedBondPhase.Failed:
                    this.IsTBondLeftEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;
                    this.IsTBondRightEstablished = this.trustedBondService.CurrentStage == TrustedBondStage.Established;
                    UpdateStatusForTrustedBondStates(LEFT_SP_STATUS_ICON_ENABLED, RIGHT_SP_STATUS_ICON_ENABLED, LEFT_SP_STATUS_CHECK_COMPLETED, RIGHT_SP_STATUS_CHECK_COMPLETED);
                    this.ShowTrustedBondFailedView();
                    break;
            }
        }

        /// <summary>
        /// Bilateral: both sides must be connected and both connect checks finished. Otherwise the
        /// right side decides if present, else the left must be present, connected and finished.
        /// Example: only the left is present, connected and finished, so the result is true. If the
        /// right is present but not connected, the result is false even when the left is connected.
        /// </summary>
        private bool IsOkAutoCloseAfterConnectComplete()
        {
            if (this.HasBilateralSoundProcessors())
            {
                return this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Right) && this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Left) && (this.IsConnectRightStateStatusCheckComplete && this.IsConnectLeftStateStatusCheckComplete);
            }

            return this.diagnostics.IsSoundProcessorPresentOnSide(Side.Right)
                       ? this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Right) && this.IsConnectRightStateStatusCheckComplete
                       : this.diagnostics.IsSoundProcessorPresentOnSide(Side.Left) && this.diagnostics.IsSoundProcessorConnectedOnSide(Side.Left) && this.IsConnectLeftStateStatusCheckComplete;
        }

        /// <summary>
        /// Restarts the 10 s timer when the status is ConnectFailed or ShouldConnect, keeping the
        /// retry path alive until a state change or an elapse decides. Every other status is
        /// ignored.
        /// </summary>
        private void HandleSoundProcessorConnectStatusChanged(ConnectStatusMessage connectStatusMessage)
        {
            var status = connectStatusMessage.Status;

            // Timeout to keep the retry button (connect restart) active
            // until either the process fails (and status changes to failed) or it connects without a SP state change
            if (status == ConnectionProgressStatus.ConnectFailed || status == ConnectionProgressStatus.ShouldConnect)
            {
                this.RestartDiagnosticTimerSilently();
            }
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method, including the one in
        /// InitViewModel, are left out unless the DEBUG symbol is defined. The navigation is not
        /// awaited, and Clear runs in a continuation whether the navigation task succeeds or fails.
        /// </summary>
        [Conditional("DEBUG")]
        private void NavigateToHomeViewModelIfOnSimulatorAndDebug()
        {
            if (DeviceInfo.DeviceType == Xamarin.Essentials.DeviceType.Virtual)
            {
                this.NavigateTo(NavigationRoute.HomeView).ContinueWith(_ => this.Clear());
            }
        }

        /// <summary>
        /// A Timer subclass that logs Start, Stop and each Elapsed. Start, Stop and Dispose are
        /// declared with new, which hides rather than overrides them, so the logging runs only when
        /// they are called through a TimerWithDebug-typed reference. The constructor attaches the
        /// logging Elapsed handler, and Dispose removes it.
        /// </summary>
        private class TimerWithDebug : Timer
        {
            public TimerWithDebug(double interval) : base(interval)
            {
                this.Elapsed += HandleElapsed;
            }

            public new void Start()
            {
                base.Start();
                Log.Logger.Information("Timer started.");
            }

            public new void Stop()
            {
                base.Stop();
                Log.Logger.Information("Timer stopped.");
            }

            public new void Dispose()
            {
                this.Elapsed -= HandleElapsed;
                base.Dispose();
            }

            private static void HandleElapsed(object sender, ElapsedEventArgs e)
            {
                Log.Logger.Information("Timer elapsed.");
            }
        }
    }
}
