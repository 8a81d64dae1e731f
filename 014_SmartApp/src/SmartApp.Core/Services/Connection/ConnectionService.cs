using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using System.Timers;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Nito.AsyncEx;
using CyveZo.App.Model.Managers;
using CyveZo.App.Model.PairingProvider;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;
using CyveZo.XPlatform.RemoteCommunication.Peripheral;
using SmartApp.Core.Events;
using SmartApp.Core.Exceptions;
using SmartApp.Core.Extensions;
using SmartApp.Core.Helpers;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Messages;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Presets;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Timers;
using SmartApp.Core.Services.Tracking;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// The connection service is the primary interface for performing most high level actions
    /// regarding connecting and changing programs even on both devices.
    /// </summary>
    public class ConnectionService : IConnectionService, IFirmwareUpdateService, ISupportsDiagnostic, BLE.XPlatform.RemoteCommunication.IXBLEInvoker, ITrustedBondService
    {
        /// <summary>
        /// Delay before the diagnostic timer fires after a Searching, Disconnected or
        /// BluetoothStateOff status while Bluetooth is on. SetConnectionStatus arms the timer with
        /// this value, and HandleDiagnosticProgressTimerElapse then decides whether to raise
        /// NoSoundProcessorsDetected.
        /// </summary>
        private const int
            DETECTION_INTERVAL_IN_MILLISECONDS = 13000; // Error margin from 12000 (client side) to 14000 (server side)

        /// <summary>
        /// Used instead of the 13 s interval when Bluetooth is off, so the diagnostic check runs
        /// after 3 s rather than 13 s.
        /// </summary>
        private const int DETECTION_INTERVAL_IN_MILLISECONDS_WHEN_BLUETOOTH_OFF = 3000;

        /// <summary>
        /// Interval of trustedBondPhaseTimer. If the trusted bond has not reached TrustedConnected
        /// within this time after StartProcedure or after the last non-trusted phase change,
        /// HandleTrustedBondPhaseTimerElapsed aborts the procedure and clears bond information.
        /// </summary>
        private const int TRUSTED_BOND_PHASE_INTERVAL = 60000; // 60 seconds.

        private readonly MvvmCross.Plugin.Messenger.IMvxMessenger messenger;
        /// <summary>
        /// Held by HandleSoundProcessorLiveListenModeEnded so that end events from the left and
        /// right devices are handled one at a time. It is taken with await, so the handler does not
        /// block a thread while it waits.
        /// </summary>
        private readonly AsyncLock liveListenEndedLock = new AsyncLock();
        /// <summary>
        /// Held for the whole of TryConnectToHearingInstruments, so overlapping calls (for example
        /// repeated demo-mode Connect calls) run their setup one after another.
        /// </summary>
        private readonly AsyncLock connectToHearingInstrumentsLock = new AsyncLock();
        /// <summary>
        /// Guards CheckForRepositorySynchronizationIssuesAndSynchronizeIfNeeded. It is per
        /// instance, unlike the three static locks below, which every ConnectionService instance
        /// shares.
        /// </summary>
        private readonly object repositorySynchronizationLock = new object();
        /// <summary>
        /// Taken inside the Task.Run body of HandleLocationChangeAsync, so location-triggered
        /// program changes run one at a time, including the up-to-10-second wait in that method.
        /// </summary>
        private static readonly object locationChangedLock = new object();
        /// <summary>
        /// Taken by InitializeProgramRepositoryForSide so the two sides never initialize the
        /// repository in parallel.
        /// </summary>
        private static readonly object initializeProgramRepositoryLock = new object();
        /// <summary>
        /// Taken by HandleSoundProcessorLiveListenModeStartedOnSide. That method is also called
        /// from InitializeProgramRepositoryForSide while initializeProgramRepositoryLock is held,
        /// so those two locks are acquired in that order.
        /// </summary>
        private static readonly object liveListenLock = new object();
        /// <summary>
        /// Created unsignalled and set by InitializeProgramRepositoryForSide after a repository has
        /// been initialized. HandleLocationChangeAsync waits on it for up to 10 s when no processor
        /// is connected. Nothing in this class resets it, so once it has been set, later waits
        /// return at once.
        /// </summary>
        private readonly ManualResetEvent initializeRepositoryManualResetEvent;

        /// <summary>
        /// The active program id before live listen mode for left side
        /// </summary>
        private string activeProgramIdBeforeLiveListenModeLeftSp;

        /// <summary>
        /// The active program id before live listen mode for right side
        /// </summary>
        private string activeProgramIdBeforeLiveListenModeRightSp;

        /// <summary>
        /// The hearing system whose configuration and instruments this service reads.
        /// SetHearingSystem replaces it whenever the hearing model raises HearingSystemChanged, and
        /// also after a successful discovery.
        /// </summary>
        private Model.IHearingSystem hearingSystem;

        private readonly IProgramRepository programRepository;
        private readonly ILocationRepository locationRepository;
        private readonly ISettingsService settingsService;
        private readonly IExceptionTrackingService exceptionTrackingService;
        private readonly BLE.IBLEManager bleManager;
        private readonly Model.IConnectionManager connectionManager;
        private readonly Model.IHearingModel hearingModel;
        private readonly IPairingProvider pairingProvider;
        private readonly IFeatureConfiguration featureConfiguration;

        private readonly IPresetRepository presetRepository;

        private readonly IDetectionService detectionService;
        /// <summary>
        /// Detect information from the last Connect(IDetectInfo, IDetectInfo) call. Its Guids are
        /// reused by RetryConnectUsingCachedDetectInfo, its model gives the family reported with
        /// DiscoveryAttemptTriggered, and a non-null value counts as recently detected. The full
        /// reset sets it back to null.
        /// </summary>
        private IDetectInfo cachedLeftDetectInformation;
        private IDetectInfo cachedRightDetectInformation;

        /// <summary>
        /// Factory that PerformUpdateAsync calls the first time a real update runs; the result is
        /// kept in firmwareUpdateManager and reused afterwards.
        /// </summary>
        private Func<Model.IFirmwareUpdateManager> initializeFirmwareUpdateManager;

        /// <summary>
        /// Backing field for PercentageComplete, which raises PercentageCompleteChanged only when
        /// this value actually changes.
        /// </summary>
        private int percentageComplete;

        /// <summary>
        /// Has a firmware upgrade been performed on right side in demo mode
        /// </summary>
        private bool firmwareUpgradePerformedOnRightSideInDemoMode;

        /// <summary>
        /// Has a firmware upgrade been performed on left side in demo mode
        /// </summary>
        private bool firmwareUpgradePerformedOnLeftSideInDemoMode;

        /// <summary>
        /// The firmware update manager performs the process of upgrading the hearing instruments (HI)
        /// with a firmware package.
        /// </summary>
        private Model.IFirmwareUpdateManager firmwareUpdateManager;

        /// <summary>
        /// Diagnostic timer. SetConnectionStatus arms it on Searching, Disconnected and
        /// BluetoothStateOff, and disarms it once the configured processors are connected. On
        /// timeout, HandleDiagnosticProgressTimerElapse runs.
        /// </summary>
        private readonly DiscardableTimer diagnosticProgressTimer;
        /// <summary>
        /// Configuration targeted by the last discovery attempt. It is Unknown until the first
        /// attempt and again after a full reset; in that state GetConfiguration falls back to the
        /// hearing system's configuration.
        /// </summary>
        private DiagnosticConfiguration diagnosticConfiguration;

        private CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider.IHearingInstrumentIdentityProvider
            hearingInstrumentIdentityProvider;

        private CyveZo.XPlatform.RemoteCommunication.Peripheral.RemoteCommunicationPeripheral remoteCommunicationPeripheral;
        private string connectedHearingInstrumentUuidRight;
        private string connectedHearingInstrumentUuidLeft;
        /// <summary>
        /// Timer with a 60 s interval. HandleTrustedBondPhaseTimerElapsed is attached only while
        /// RestartTrustedBondPhaseTimer has it running, and StopTrustedBondPhaseTimer detaches it.
        /// System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default until
        /// it is stopped.
        /// </summary>
        private System.Timers.Timer trustedBondPhaseTimer;

        /// <summary>
        /// Occurs when no sound processors are detected while
        /// BLE is being scanned for sound processors to connect to.
        /// </summary>
        public event EventHandler NoSoundProcessorsDetected;

        /// <summary>
        /// Occurs when repository [synchronize] is started..
        /// </summary>
        public event EventHandler RepositorySynchronizationStarted;

        /// <summary>
        /// Occurs when repository [synchronize] is end..
        /// </summary>
        public event EventHandler RepositorySynchronizationEnded;

        /// <summary>
        /// Occurs when connection mode changed.
        /// </summary>
        public event EventHandler ConnectionModeChanged;

        /// <summary>
        /// Occurs when active program is changing.
        /// </summary>
        public event EventHandler ActiveProgramChanging;

        /// <summary>
        /// Occurs when active program changed.
        /// </summary>
        public event EventHandler<ProgramChangedEventArgs> ActiveProgramChanged;

        /// <summary>
        /// Occurs when the state of the mix-in mode is changed.
        /// </summary>
        public event EventHandler MixInModeChanged;

        /// <summary>
        /// Occurs when a discovery attempt is triggered.
        /// </summary>
        public event EventHandler<DiscoveryAttemptEventArgs> DiscoveryAttemptTriggered;

        /// <summary>
        /// Occurs when the discovery attempt fails, i.e. no device around or the survey timeout period has elapsed.
        /// </summary>
        public event EventHandler DiscoveryAttemptFailedOrTimedOut;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionService"/> class.
        /// </summary>
        /// <param name="initializeFirmwareUpdateManager">The initialize firmware update manager.</param>
        public ConnectionService(Func<Model.IFirmwareUpdateManager> initializeFirmwareUpdateManager)
        {
            // All collaborators come from the MvvmCross IoC container during construction, so they
            // must already be registered when this service is created.
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
            locationRepository = Mvx.IoCProvider.Resolve<ILocationRepository>();
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            exceptionTrackingService = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();
            featureConfiguration = Mvx.IoCProvider.Resolve<IFeatureConfiguration>();

            this.initializeFirmwareUpdateManager = initializeFirmwareUpdateManager;
            // Starts unsignalled, so a location change that arrives before any repository
            // initialization waits up to 10 s in HandleLocationChangeAsync.
            initializeRepositoryManualResetEvent = new ManualResetEvent(false);
            diagnosticProgressTimer = new DiscardableTimer();

            // The BLE manager, connection manager, hearing model and pairing provider are obtained
            // with GetSingleton. This service therefore subscribes to the same instances that the
            // rest of the app uses.
            bleManager = Mvx.IoCProvider.GetSingleton<BLE.IBLEManager>();
            connectionManager = Mvx.IoCProvider.GetSingleton<Model.IConnectionManager>();
            hearingModel = Mvx.IoCProvider.GetSingleton<Model.IHearingModel>();
            pairingProvider = Mvx.IoCProvider.GetSingleton<IPairingProvider>();
            // The handler is removed before it is added so that exactly one subscription exists
            // even if it was attached before. The same remove-then-add pattern appears throughout
            // this class.
            pairingProvider.OnPairingChanged -= HandlePairingChangedAtOsLevel;
            pairingProvider.OnPairingChanged += HandlePairingChangedAtOsLevel;
            // Stores the current system and subscribes to HearingSystemChanged, so hearingSystem
            // follows later model changes. It runs before Devices is built, and every later read
            // of hearingSystem relies on it.
            SetHearingSystem(hearingModel.CurrentHearingSystem);

            // 1. Setup Intelligent Memory representations for connected sound processors
            Devices = new Dictionary<Side, IConnectionDevice>
            {
                { Side.Left, new ConnectionDevice(Side.Left, connectionManager) },
                { Side.Right, new ConnectionDevice(Side.Right, connectionManager) }
            };

            // 3. Setup main connection and program change affecting event handlers for each sound processor
            Devices[Side.Left].Connecting += HandleSoundProcessorConnecting;
            Devices[Side.Right].Connecting += HandleSoundProcessorConnecting;
            // SetUpConnectedHearingInstrument removes and re-adds the Connecting and
            // ConnectionChanged subscriptions per device, and it also attaches the live-listen and
            // mix-in handlers that are not attached here.
            Devices[Side.Left].ConnectionChanged += HandleConnectionChange;
            Devices[Side.Right].ConnectionChanged += HandleConnectionChange;
            Devices[Side.Left].ActiveProgramChanging += HandleActiveProgramChanging;
            Devices[Side.Right].ActiveProgramChanging += HandleActiveProgramChanging;
            Devices[Side.Left].ActiveProgramChanged += HandleActiveProgramChanged;
            Devices[Side.Right].ActiveProgramChanged += HandleActiveProgramChanged;

            // Bluetooth 
            bleManager.OnStateChanged -= HandleBluetoothStateChanged;
            // When Bluetooth turns on, HandleBluetoothStateChanged reconnects; for any other state
            // it publishes BluetoothStateOff.
            bleManager.OnStateChanged += HandleBluetoothStateChanged;

            firmwareUpgradePerformedOnLeftSideInDemoMode = false;
            firmwareUpgradePerformedOnRightSideInDemoMode = false;
            // The timer is created but not started; StartProcedure starts it through
            // RestartTrustedBondPhaseTimer.
            trustedBondPhaseTimer = new System.Timers.Timer(TRUSTED_BOND_PHASE_INTERVAL);
        }

        /// <summary>
        /// Gets the devices.
        /// </summary>
        public Dictionary<Side, IConnectionDevice> Devices { get; }

        /// <summary>
        /// Gets the connection mode for this connection service.
        /// </summary>
        /// <value>The connection mode.</value>
        public ConnectionMode ConnectionMode
        {
            get
            {
                // In demo mode the mode comes only from DemoModeIsBilateral; the stored string and
                // the connected devices are ignored.
                if (settingsService.DemoMode)
                {
                    if (settingsService.DemoModeIsBilateral)
                    {
                        return ConnectionMode.BilateralSync;
                    }
                    return ConnectionMode.Unilateral;
                }
                // Outside demo mode the mode is persisted in settings as the enum's ToString text.
                var connectionModeFromSettingsService = settingsService.ConnectionMode;
                // When nothing is stored yet, the mode is derived from the devices and persisted.
                // Later reads then return the stored text, even if the devices change, until the
                // private setter writes a new value.
                if (string.IsNullOrEmpty(connectionModeFromSettingsService))
                {
                    var resolvedConnectionMode = GetCurrentConnectionMode();
                    settingsService.ConnectionMode = resolvedConnectionMode.ToString();

                    return resolvedConnectionMode;
                }
                // The stored text is compared with enum names. Any other non-empty text, including
                // an unrecognised value, falls through to Unilateral.
                if (connectionModeFromSettingsService == ConnectionMode.BilateralSync.ToString())
                {
                    return ConnectionMode.BilateralSync;
                }
                if (connectionModeFromSettingsService == ConnectionMode.Bilateral.ToString())
                {
                    return ConnectionMode.Bilateral;
                }
                return ConnectionMode.Unilateral;
            }
            private set
            {
                // Writes to settings and raises ConnectionModeChanged only when the stored text
                // differs. For example, setting Bilateral while "Bilateral" is stored raises
                // nothing.
                if (settingsService.ConnectionMode != value.ToString())
                {
                    settingsService.ConnectionMode = value.ToString();
                    ConnectionModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the current connection status.
        /// </summary>
        /// <returns>The current connection status.</returns>
        public ConnectionProgressStatus CurrentConnectionStatus { get; private set; }

        /// <summary>
        /// Gets the current connection status for left side.
        /// </summary>
        /// <returns>The current connection status for left side.</returns>
        public ConnectionProgressStatus CurrentConnectionStatusLeft { get; private set; }

        /// <summary>
        /// Gets the current connection status for right side.
        /// </summary>
        /// <returns>The current connection status for right side.</returns>
        public ConnectionProgressStatus CurrentConnectionStatusRight { get; private set; }

        /// <summary>
        /// Gets a value indicating whether processors have been configured before.
        /// </summary>
        /// <value><c>true</c> if processors configured previously; otherwise, <c>false</c>.</value>
        public bool SoundProcessorsConfiguredPreviously =>
            GetDevice(Side.Left).Available 
            || GetDevice(Side.Right).Available 
            || (!string.IsNullOrEmpty(settingsService.SerialRightSide) 
            || !string.IsNullOrEmpty(settingsService.SerialLeftSide));

        /// <summary>
        /// Returns true if any of the sound processors are in LiveListen mode
        /// </summary>
        public bool LiveListenModeIsOn
        {
            get
            {
                // Only available devices count here; a disconnected device's live-listen flag is
                // ignored.
                foreach (var side in new[] { Side.Left, Side.Right })
                {
                    if (Devices[side].Available && Devices[side].IsInLiveListenMode)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether sound processors should be paired before detect.
        /// </summary>
        /// <value><c>true</c> if sound processors should be paired before detect; otherwise, <c>false</c>.</value>
        public bool SoundProcessorsShouldBePairedBeforeDetect => !hearingModel.RunningOnDroid;

        /// <summary>
        /// Gets a value indicating whether this instance is bluetooth enabled.
        /// </summary>
        public bool IsBluetoothEnabled => bleManager.State == BLE.BLEState.On;

        /// <summary>
        /// Gets a value indicating whether there are any arranged sound processors.
        /// </summary>
        public bool HasArrangedSoundProcessors
        {
            get
            {
                // if serials are not presents return false
                if (string.IsNullOrEmpty(settingsService.GetSerialNumber(Side.Right))
                    && string.IsNullOrEmpty(settingsService.GetSerialNumber(Side.Left)))
                {
                    return false;
                }

                // At least one serial is stored at this point. The processors count as arranged if
                // either device is connected or paired at OS level, or if the hearing system has a
                // known configuration with at least one supported instrument. For example, a right
                // serial is stored, nothing is connected or paired, and the configuration is
                // Unknown: the result is false.
                return Devices[Side.Left].Available || Devices[Side.Left].IsPairedOnOsLevel ||
                       Devices[Side.Right].Available || Devices[Side.Right].IsPairedOnOsLevel ||
                       ((hearingSystem.GetHearingSystemConfiguration() != Model.HearingSystemConfiguration.Unknown) &&
                        (hearingSystem.HILeft.IsHearingInstrumentSupported(featureConfiguration) ||
                         hearingSystem.HIRight.IsHearingInstrumentSupported(featureConfiguration)));
            }
        }

        /// <summary>
        /// Gets a value indicating whether any of the sound processors is configured as fitted remotely
        /// </summary>
        public bool IsAnySoundProcessorFittedRemotely { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is sound processor demo.
        /// </summary>
        public bool IsSoundProcessorDemo =>
            Devices[Side.Left].IsSoundProcessorDemo || Devices[Side.Right].IsSoundProcessorDemo;

        /// <summary>
        /// Initializes BLE manager by injecting the connection state manager.
        /// </summary>
        /// <param name="connectionStateManagerResolver">Resolver for the connection state manager.</param>
        public void InitializeBle(Func<IConnectionStateManager> connectionStateManagerResolver)
        {
            // The BLE manager is initialized before the resolver runs. The resolver's return value
            // is discarded; only the call itself matters here.
            bleManager.Initialize();
            connectionStateManagerResolver();
        }

        /// <summary>
        /// Plays a melody on all available sound processors.
        /// This method will not return until the sounds are played.
        /// </summary>
        public async Task PlayMelody(Melody melody)
        {
            // Synchronizing is published first and Synchronized in the finally block, so
            // subscribers get the closing message even if a device call throws.
            try
            {
                messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.Synchronizing });

                // Right plays before left, one after the other. After each available device the
                // method waits for that melody's delay, so the total wait is the delay times the
                // number of available devices. With none available it returns right after the two
                // messages.
                foreach (var device in new[] { Side.Right, Side.Left })
                {
                    if (Devices[device].Available)
                    {
                        Devices[device].PlayMelody(melody);
                        await Task.Delay(Constants.GetDelayTimeForMelody(melody));
                    }
                }
            }
            finally
            {
                messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.Synchronized });
            }
        }

        /// <summary>
        /// Plays a visual pattern or pulse on all available, non-remote fitted sound processors.
        /// This method will not return until the pattern is indicated.
        /// </summary>
        public async Task IndicatePattern(VisualIndication visualIndication)
        {
            try
            {
                // Unlike PlayMelody, the pattern starts on both devices back to back, followed by
                // a single shared delay that runs only if at least one device was available.
                var anyIndication = false;

                messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.Synchronizing });

                foreach (var soundProcessor in new[] { Devices[Side.Left], Devices[Side.Right] })
                {
                    if (soundProcessor.Available)
                    {
                        soundProcessor.IndicatePattern(visualIndication);
                        anyIndication = true;
                    }
                }

                if (anyIndication)
                {
                    await Task.Delay(Constants.GetDelayTimeForVisualIndication(visualIndication));
                }
            }
            finally
            {
                messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.Synchronized });
            }
        }

        /// <summary>
        /// Determines whether firmware update is availible on the sound processor on the corresponding side
        /// </summary>
        /// <returns>
        /// <c>true</c> if firmware update is available on the specified side; otherwise, <c>false</c>.
        /// </returns>
        public bool IsFirmwareUpdateAvailable(Side side) => IsFirmwareUpdateAvailable(Devices[side]);

        /// <summary>
        /// Sends a DeviceUpdate.Idle to any subscribers if and only if bluetooth is off.
        /// </summary>
        public void NotifyIfBluetoothOff()
        {
            // Bluetooth is not supported in demo mode
            if (settingsService.DemoMode)
            {
                return;
            }

            // SetConnectionStatus with Side.Unknown compares against the right side's status, so
            // nothing is published if the right status is already BluetoothStateOff.
            if (!IsBluetoothEnabled)
            {
                SetConnectionStatus(ConnectionProgressStatus.BluetoothStateOff, "Bluetooth state off.", Side.Unknown);
            }
        }

        /// <summary>
        /// Sends a DeviceUpdate.Idle to any subscribers if and only if currently searching.
        /// </summary>
        public void NotifyIfSearching()
        {
            // Bluetooth is not supported in demo mode
            if (settingsService.DemoMode)
            {
                return;
            }

            // Republishes only when the overall status is already Searching. The per-side
            // comparison in SetConnectionStatus can still suppress the message.
            if (CurrentConnectionStatus == ConnectionProgressStatus.Searching)
            {
                SetConnectionStatus(ConnectionProgressStatus.Searching, "Searching ...", Side.Unknown);
            }
        }

        /// <summary>
        /// Sets the demo mode.
        /// </summary>
        /// <param name="enabled">If set to <c>true</c> enably else disable.</param>
        public void SetDemoMode(bool enabled)
        {
            // The flag is stored first, then discovery stops and both devices are disconnected.
            settingsService.DemoMode = enabled;
            StopDetecting();
            var sideOfSoundProcessorInLiveListenMode = new List<Side>();
            // Each side is checked for live-listen mode before its Disconnect call, so the
            // LiveListenChange messages below can name the sides that were streaming.
            if (Devices[Side.Left] != null)
            {
                if (Devices[Side.Left].Available && Devices[Side.Left].IsInLiveListenMode)
                {
                    sideOfSoundProcessorInLiveListenMode.Add(Side.Left);
                }
                Devices[Side.Left].Disconnect();
            }
               
            if (Devices[Side.Right] != null)
            {
                if (Devices[Side.Right].Available && Devices[Side.Right].IsInLiveListenMode)
                {
                    sideOfSoundProcessorInLiveListenMode.Add(Side.Right);
                }
                Devices[Side.Right].Disconnect();
            }

            // When this condition holds, the demo repository is selected and emptied, and its
            // locations are unlinked, so the next demo connection rebuilds its programs from
            // scratch.
            if (settingsService.DemoMode && !enabled || enabled)
            {
                // Switch program repository and clear it in demo mode to ensure it will be install correctly
                programRepository.SwitchToRepository(ProgramRepositoryType.Demo);
                ClearRepositoryProgramsAndRelatedLocations(programRepository, locationRepository);
            }

            foreach (var side in sideOfSoundProcessorInLiveListenMode)
            {
                messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.LiveListenChange, Side = side });
            }

            // Status goes back to Searching on the Unknown side; see SetConnectionStatus for how
            // Unknown is compared.
            SetConnectionStatus(ConnectionProgressStatus.Searching, "Searching ...", Side.Unknown);

            // Set to true on every toggle, so a demo session starts bilateral: the ConnectionMode
            // getter then returns BilateralSync.
            settingsService.DemoModeIsBilateral = true;
            hearingModel.DemoMode = enabled;
            messenger.Publish(new DemoModeStatusMessage(this, enabled ? DemoModeState.On : DemoModeState.Off));
        }

        /// <summary>
        /// Checks whether there are any paired sound processors.
        /// </summary>
        public bool HasPairedSoundProcessors() => hearingSystem.AnyPairedHearingInstruments();

        /// <summary>
        /// Resets all sound processor settings.
        /// </summary>
        public async Task ResetAllSoundProcessorSettingsAndData()
        {
            // The demo upgrade flags and the last connected family are reset even in demo mode,
            // before the early return below.
            firmwareUpgradePerformedOnLeftSideInDemoMode = false;
            firmwareUpgradePerformedOnRightSideInDemoMode = false;

            settingsService.LastConnectedSoundProcessorFamily = SoundProcessorFamily.Unknown;

            // Bluetooth is not supported in demo mode
            if (settingsService.DemoMode)
            {
                return;
            }

            // Each of the four steps below has its own try/catch that reports through
            // TrackUnPairAllSoundProcessorsBug and carries on, so one failing step does not stop
            // the later ones.
            Serilog.Log.Logger.Information("ResetAllSoundProcessorSettingsAndData started: 1. Stop detecting");

            // 1. Stop discovery of hearing instruments
            try
            {
                StopDetecting();
            }
            catch (Exception ex)
            {
                TrackUnPairAllSoundProcessorsBug(ex, "1: 'Stop detecting'");
            }

            Serilog.Log.Logger.Information("ResetAllSoundProcessorSettingsAndData 2. Clear and release GN resources.");

            // 2. UnPair all known hearing instruments and forget any former hi system configuration
            try
            {
                // Order: disconnect at the connection manager and on both devices, drop trusted
                // bond data, make the current, live and cached systems forget their configuration,
                // then forget the system and reset the connection manager.
                await connectionManager.DisconnectAsync();
                Devices[Side.Left].Disconnect();
                Devices[Side.Right].Disconnect();
                connectionManager.ClearTrustedBondInformation();
                hearingModel.CurrentHearingSystem.ForgetHearingSystemConfiguration();
                hearingModel.LiveHearingSystem.ForgetHearingSystemConfiguration();
                hearingSystem.ForgetHearingSystemConfiguration();
                connectionManager.ForgetSystem(true);
                await connectionManager.Reset(true, true);

                // These run only if every call above succeeded; an exception earlier leaves the
                // diagnostic configuration and cached detect information as they were.
                diagnosticConfiguration = DiagnosticConfiguration.Unknown;
                cachedLeftDetectInformation = null;
                cachedRightDetectInformation = null;
            }
            catch (Exception ex)
            {
                TrackUnPairAllSoundProcessorsBug(ex, "2: 'Clear and release GN resources'");
            }

            Serilog.Log.Logger.Information("ResetAllSoundProcessorSettingsAndData 3. Clear all internal data, do this even if the HI unpair fails above.");

            // 3. Clear all internal data, do this even if the HI unpair failed
            try
            {
                // 3.1 Clear sp information for both sides
                foreach (var side in new[] { Side.Left, Side.Right })
                {
                    // Cleared per side so that stored serials and identifiers no longer mark a
                    // processor as present.
                    settingsService.ClearSpInformation(side);
                }

                // 3.2 Clear program repository
                ClearRepositoryProgramsAndRelatedLocations(programRepository, locationRepository);
            }
            catch (Exception ex)
            {
                TrackUnPairAllSoundProcessorsBug(ex, "3: 'Clear all data'");
            }

            Serilog.Log.Logger.Information("ResetAllSoundProcessorSettingsAndData 4. Stop GN HI connect.");

            // 4. Stop it all, prevent any HI's that we fail to unpair from connecting automatically
            try
            {
                // StopConnect also publishes NoDevicesFound or BluetoothStateOff, depending on the
                // radio.
                StopConnect();
            }
            catch (Exception ex)
            {
                TrackUnPairAllSoundProcessorsBug(ex, "4: Stop connect");
            }
        }

        /// <summary>
        /// Resets all application setting.
        /// </summary>
        public async Task ResetAllAppSettingsAndData()
        {
            // In demo mode the call above returns early, but the per-side ClearAllInformation loop
            // still runs.
            await ResetAllSoundProcessorSettingsAndData();

            foreach (var side in new[] { Side.Left, Side.Right })
            {
                settingsService.ClearAllInformation(side);
            }
        }

        /// <summary>
        /// Stop all connections to running sound processors.
        /// </summary>
        public void StopConnect()
        {
            // Discovery is cancelled first; the published status then depends only on whether
            // Bluetooth is on.
            StopDetecting();
            if (IsBluetoothEnabled)
            {
                SetConnectionStatus(ConnectionProgressStatus.NoDevicesFound, "Searching canceled.", Side.Unknown);
            }
            else
            {
                SetConnectionStatus(ConnectionProgressStatus.BluetoothStateOff, "Bluetooth state off.", Side.Unknown);
            }
        }

        /// <summary>
        /// Connects to any running hearing instruments. If none are running and Bluetoot is on, it will resume detecting.
        /// </summary>
        public async Task Connect(bool useCachedSpInfoForFasterConnection = true)
        {
            // Nothing to do in demo mode when a demo processor is already attached.
            if (settingsService.DemoMode && IsSoundProcessorDemo)
            {
                return;
            }

            // The location repository's demo flag follows demo mode on every connect.
            locationRepository.UseDemoRepository = settingsService.DemoMode;
            if (settingsService.DemoMode)
            {
                programRepository.SwitchToRepository(ProgramRepositoryType.Demo);
                // Demo mode takes no BLE discovery path; it sets up the instruments the hearing
                // system already reports as connected.
                await TryConnectToHearingInstruments();
            }
            else
            {
                programRepository.SwitchToRepository(ProgramRepositoryType.Standard);
                Guid? leftDeviceGuid = null;
                Guid? rightDeviceGuid = null;
                // Stored identifiers are turned into Guids so discovery can target known devices.
                // With useCachedSpInfoForFasterConnection false, both Guids are null, and
                // TriggerDiscoveryAttempt then records DiagnosticConfiguration.Right.
                if (useCachedSpInfoForFasterConnection)
                {
                    leftDeviceGuid = ConnectionServiceHelper.GetGuidFromIdentifier(settingsService.GetSoundProcessorIdentifier(Side.Left)); // For quicker connection on digitals (2017)
                    rightDeviceGuid = ConnectionServiceHelper.GetGuidFromIdentifier(settingsService.GetSoundProcessorIdentifier(Side.Right)); // For quicker connection on digitals (2017)
                }

                StartDetecting(leftDeviceGuid, rightDeviceGuid);
            }
        }

        /// <summary>
        /// Starts discovery of both hearing instruments
        /// </summary>
        /// <param name="leftDetectInformation"></param>
        /// <param name="rightDetectInformation"></param>
        public void Connect(IDetectInfo leftDetectInformation, IDetectInfo rightDetectInformation)
        {
            // Cached before detecting, so retries, family reporting and the recently-detected
            // checks use them. Passing null clears the cache for that side.
            cachedLeftDetectInformation = leftDetectInformation;
            cachedRightDetectInformation = rightDetectInformation;
            StartDetecting(leftDetectInformation?.Guid, rightDetectInformation?.Guid);
        }

        /// <summary>
        /// Disconnects from all running hearing instruments.
        /// </summary>
        public void Disconnect(bool doSuspendSoundProcessorDiscovery = true)
        {
            // With false, only the available devices are disconnected and discovery is left as it
            // is.
            if (doSuspendSoundProcessorDiscovery)
            {
                StopDetecting();
            }
            foreach (var side in new[] { Side.Left, Side.Right })
            {
                var soundProcessor = Devices[side];
                if (soundProcessor.Available)
                {
                    soundProcessor.Disconnect();
                }
            }
        }

        /// <summary>
        /// For retrying to connect if a system error occured using the cached detect informations
        /// </summary>
        public async Task RetryConnectUsingCachedDetectInfo()
        {
            // Scanning is stopped and awaited before discovery restarts with the Guids from the
            // last Connect(IDetectInfo, IDetectInfo) call. A null cache entry gives a null Guid
            // for that side.
            await Mvx.IoCProvider.Resolve<IDetectionService>().StopScanning();
            StartDetecting(cachedLeftDetectInformation?.Guid, cachedRightDetectInformation?.Guid);
        }

        /// <summary>
        /// Changes the active program on all available, non-remote fitted sound processors
        /// </summary>
        /// <param name="programId">New program id</param>
        public void ChangeProgram(string programId)
        {
            var program = programRepository.GetById(programId);
            // A disabled program is ignored without any message or status change.
            if (program.Enabled)
            {
                messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.ActiveProgramChanging });
                var leftDevice = Devices[Side.Left];
                var rightDevice = Devices[Side.Right];
                // A program for both sides goes to both devices. The left device is always told to
                // make it the active program (second argument true).
                if (program.Side == ProgramSide.Left || program.Side == ProgramSide.Both)
                {
                    leftDevice.ChangeProgram(program, true);
                }
                if (program.Side == ProgramSide.Right || program.Side == ProgramSide.Both)
                {
                    // The right device makes the program active only if one side is unavailable,
                    // the mode is Bilateral, or demo mode is on. For example, with both sides
                    // available, BilateralSync and no demo mode, the value is false.
                    var shallSelectActiveProgram = !rightDevice.Available || !leftDevice.Available || ConnectionMode == ConnectionMode.Bilateral || settingsService.DemoMode;
                    rightDevice.ChangeProgram(program, shallSelectActiveProgram);
                }
            }
        }

        /// <summary>
        /// Check if any connection
        /// </summary>
        /// <returns><c>true</c>, if any sound processor is connected, <c>false</c> otherwise.</returns>
        public bool IsAnySoundProcessorConnected() =>
            new[] { Side.Right, Side.Left }.Any(side => Devices[side].Available);

        /// <summary>
        /// Check if any of the sound processors are in live listen mode
        /// </summary>
        /// <returns><c>true</c>, if any sound processor is in live listen mode, <c>false</c> otherwise.</returns>
        public bool IsAnySoundProcessorInLiveListenMode() =>
            ConnectionServiceHelper.IsAnySoundProcessorInLiveListenMode(Devices);

        /// <summary>
        /// Handles the location change speaking to the two sound processors.
        /// </summary>
        /// <param name="locationChangedId">Location changed identifier.</param>
        public void HandleLocationChangeAsync(string locationChangedId)
        {
            // Bluetooth is not supported in demo mode
            if (settingsService.DemoMode)
            {
                return;
            }

            // Despite the name, the method returns void at once. The work runs on the thread pool,
            // serialized by the static locationChangedLock.
            Task.Run(() =>
            {
                lock (locationChangedLock)
                {
                    var location = locationRepository.GetById(locationChangedId);
                    if (location != null && !string.IsNullOrEmpty(location.ProgramId))
                    {
                        var program = programRepository.GetById(location.ProgramId);
                        // Skipped while any processor is in live listen, and for missing or
                        // disabled programs.
                        if (program != null && !IsAnySoundProcessorInLiveListenMode() && program.Enabled)
                        {
                            if (IsAnySoundProcessorConnected())
                            {
                                ChangeProgram(program.Id);
                            }
                            else
                            {
                                // With no processor connected, the method waits up to 10 s for
                                // repository initialization and then changes the program whether
                                // the wait was signalled or timed out. The pool thread is blocked
                                // while holding locationChangedLock, so later location changes
                                // queue behind it.
                                initializeRepositoryManualResetEvent.WaitOne(10000);
                                ChangeProgram(program.Id);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Creates, adds and activates a new user defined program based on the chosen program.
        /// </summary>
        /// <param name="basedOnProgram">The basis for the new program.</param>
        /// <param name="defaultIconPath">A default icon path.</param>
        /// <param name="location">The location for the program.</param>
        /// <param name="programName">The name of the new program.</param>
        public void CreateAddAndActivateNewUserDefinedProgram(Program basedOnProgram, string defaultIconPath, Location location, string programName)
        {
            // Copies the name, link tag, side, number and tone levels of the basis, uses the
            // default icon and records the basis as parent. The constructor receives Original, but
            // the initializer overrides the type: an Original basis gives Plus, and any other type
            // gives PlusStreaming.
            var newProgram = new Program(basedOnProgram.Name, basedOnProgram.LinkTag, basedOnProgram.Side,
                basedOnProgram.ProgramNumber, defaultIconPath, basedOnProgram.BassLevel, basedOnProgram.MiddleLevel,
                basedOnProgram.TrebleLevel,
                isDemo: basedOnProgram.IsDemo,
                programType: ProgramType.Original,
                parentProgramId: basedOnProgram.Id)
            {
                ProgramType =
                    (basedOnProgram.ProgramType == ProgramType.Original ? ProgramType.Plus : ProgramType.PlusStreaming),
                ActivePresetId = basedOnProgram.ActivePresetId,
                UserChangedPreset = basedOnProgram.UserChangedPreset,
                BackgroundNoiseReduction = basedOnProgram.BackgroundNoiseReduction,
                ImpulseNoiseReduction = basedOnProgram.ImpulseNoiseReduction,
                Enabled = basedOnProgram.Enabled
            };

            // The location is pointed at the new id before the program is inserted.
            if (location != null)
            {
                location.ProgramId = newProgram.Id;
                locationRepository.Update(location);
            }

            // A null or empty name keeps the name copied from the basis.
            if (!string.IsNullOrEmpty(programName))
            {
                newProgram.Name = programName;
            }
            programRepository.Insert(newProgram);
            // Activation goes through ChangeProgram, which skips the program if the copied Enabled
            // flag is false.
            ChangeProgram(newProgram.Id);
        }

        /// <summary>
        /// Gets the side of the sound processor which is the "master"
        /// </summary>
        /// <returns>The side of the sound processor which is the master</returns>
        public Side GetMasterSide()
        {
            var leftSoundProcessor = Devices[Side.Left];
            var rightSoundProcessor = Devices[Side.Right];
            // In Bilateral mode (not BilateralSync) with both sides available, the side with more
            // programs is master, and a tie gives Right. For example, left 4 and right 4 gives
            // Right; left 5 and right 3 gives Left.
            if (ConnectionMode == ConnectionMode.Bilateral && leftSoundProcessor.Available &&
                rightSoundProcessor.Available)
            {
                return leftSoundProcessor.NumberOfPrograms <= rightSoundProcessor.NumberOfPrograms
                    ? Side.Right
                    : Side.Left;
            }
            // Otherwise an available side wins, right first. With neither available, Left is
            // chosen only if a real left serial is stored (not empty and not "N/A"); otherwise
            // Right.
            if (Devices[Side.Right].Available)
            {
                return Side.Right;
            }
            if (Devices[Side.Left].Available)
            {
                return Side.Left;
            }
            if (!string.IsNullOrEmpty(settingsService.SerialLeftSide) &&
                settingsService.SerialLeftSide != "N/A")
            {
                return Side.Left;
            }
            return Side.Right;
        }

        /// <summary>
        /// Return true if any sound processors has connectivity issues
        /// </summary>
        public bool AnyConnectivityIssues()
        {
            return hearingSystem.AnyConnectivityIssues();
        }

        private void StopDetecting()
        {
            // Any attempt in progress is cancelled before discovery is suspended.
            connectionManager.CancelDiscoveryAttempt();
            connectionManager.SuspendDiscovery();
        }

        /// <summary>
        /// Clears the repository of programs.
        /// </summary>
        private static void ClearRepositoryProgramsAndRelatedLocations(IProgramRepository programRepository, ILocationRepository locationRepository)
        {
            // Each program is removed through RemoveProgramAndRelatedLocationsFromRepository,
            // which first unlinks the locations that point to it.
            foreach (var program in programRepository.Programs)
            {
                RemoveProgramAndRelatedLocationsFromRepository(program, programRepository, locationRepository);
            }
        }

        private static void RemoveProgramAndRelatedLocationsFromRepository(Program program, IProgramRepository programRepository, ILocationRepository locationRepository)
        {
            // Locations that reference the program get an empty ProgramId and are saved before the
            // program is deleted, so no location keeps the deleted id.
            var locations = locationRepository.Locations.Where(x => x.ProgramId == program.Id);
            foreach (var location in locations)
            {
                location.ProgramId = string.Empty;
                locationRepository.Update(location);
            }
            programRepository.Delete(program);
        }

        private void StartDetecting(Guid? leftDeviceGuid, Guid? rightDeviceGuid)
        {
            // A running BLE scan is stopped first, so discovery starts from an idle scanner.
            if (bleManager.IsScanning)
            {
                bleManager.StopScanning();
            }
            TriggerDiscoveryAttempt(leftDeviceGuid, rightDeviceGuid);
        }

        private void TriggerDiscoveryAttempt(Guid? leftDeviceGuid, Guid? rightDeviceGuid)
        {
            // With Bluetooth in any state other than On, this does nothing: no status, no
            // subscription and no event.
            if (bleManager.State == BLE.BLEState.On)
            {
                // The diagnostic target is inferred from the Guids: both present gives Bilateral,
                // only left gives Left, and anything else, including only right or neither, gives
                // Right.
                if (leftDeviceGuid.HasValue && rightDeviceGuid.HasValue)
                {
                    diagnosticConfiguration = DiagnosticConfiguration.Bilateral;
                }
                else if (leftDeviceGuid.HasValue)
                {
                    diagnosticConfiguration = DiagnosticConfiguration.Left;
                }
                else
                {
                    diagnosticConfiguration = DiagnosticConfiguration.Right;
                }

                SetConnectionStatus(ConnectionProgressStatus.Searching, "Searching...", Side.Unknown);
                
                // Handlers are removed before being re-added, so repeated attempts do not stack
                // subscriptions.
                connectionManager.DiscoverStateChanged -= HandleDiscoverStateChanged;
                connectionManager.TrustedBondRequired -= HandleTrustedBondRequired;
                connectionManager.DiscoverProgressChanged -= HandleDiscoverProgressChanged;

                connectionManager.DiscoverStateChanged += HandleDiscoverStateChanged;
                connectionManager.TrustedBondRequired += HandleTrustedBondRequired;
                connectionManager.DiscoverProgressChanged += HandleDiscoverProgressChanged;
                connectionManager.TriggerDiscoveryAttempt(true, leftDeviceGuid, rightDeviceGuid);

                // Raised after the attempt has been triggered, carrying the target configuration
                // and the family taken from cached detect information (left preferred).
                DiscoveryAttemptTriggered?.Invoke(this, new DiscoveryAttemptEventArgs(diagnosticConfiguration, GetSoundProcessorFamilyFromCachedDetectInformation()));
            }
        }

        private async Task TryConnectToHearingInstruments()
        {
            using (await connectToHearingInstrumentsLock.LockAsync())
            {
                // 2. Reselect last used hearing instruments if they are still assigned to the application
                if (NotAllSoundProcessorHasConnectedOrIsConnecting())
                {
                    SetConnectionStatus(ConnectionProgressStatus.Searching, "Searching...", Side.Unknown);

                    // Each instrument the hearing system reports as connected is set up and then
                    // marked Connected on its side. Setup does nothing for a device that is
                    // already Available.
                    var configuredHearingInstruments = hearingSystem.GetConnectedHearingInstruments();
                    if (configuredHearingInstruments.Any())
                    {
                        foreach (var hearingInstrument in configuredHearingInstruments)
                        {
                            await SetUpConnectedHearingInstrument(hearingInstrument);
                            SetConnectionStatus(ConnectionProgressStatus.Connected, "Connected",
                                hearingInstrument.Side == Model.HearingInstrumentSide.Left ? Side.Left : Side.Right);
                        }
                    }

                    // 3. Listen for connection progress on hearing instruments i.e. for GN processed changed to connected
                    if (!hearingSystem.HILeft.IsDeviceConnected &&
                        hearingSystem.HILeft.State != Model.HearingInstrumentState.Connecting)
                    {
                        // Only sides that are neither connected nor connecting get a progress
                        // handler; the handler removes itself once that instrument reaches
                        // Connected.
                        hearingSystem.HILeft.ConnectionProgressChanged -=
                            HandleConnectionProgressChangedOnLeftHearingInstrument;
                        hearingSystem.HILeft.ConnectionProgressChanged +=
                            HandleConnectionProgressChangedOnLeftHearingInstrument;
                    }

                    if (!hearingSystem.HIRight.IsDeviceConnected &&
                        hearingSystem.HIRight.State != Model.HearingInstrumentState.Connecting)
                    {
                        hearingSystem.HIRight.ConnectionProgressChanged -=
                            HandleConnectionProgressChangedOnRightHearingInstrument;
                        hearingSystem.HIRight.ConnectionProgressChanged +=
                            HandleConnectionProgressChangedOnRightHearingInstrument;
                    }
                }
            }
        }

        private async void HandleConnectionProgressChangedOnRightHearingInstrument(Model.IHearingInstrument instrument)
        {
            // Publishes Connecting only when the overall status is not already Connecting, so
            // repeated Connecting progress produces one message.
            if (instrument.State == Model.HearingInstrumentState.Connecting)
            {
                if (CurrentConnectionStatus != ConnectionProgressStatus.Connecting)
                {
                    SetConnectionStatus(ConnectionProgressStatus.Connecting, "Connecting...", Side.Right);
                }
            }
            else if (instrument.State == Model.HearingInstrumentState.Connected)
            {
                // Unsubscribes before setup, so a later Connected notification is not handled a
                // second time.
                hearingSystem.HIRight.ConnectionProgressChanged -=
                    HandleConnectionProgressChangedOnRightHearingInstrument;
                await SetUpConnectedHearingInstrument(instrument);
            }
        }

        private async void HandleConnectionProgressChangedOnLeftHearingInstrument(Model.IHearingInstrument instrument)
        {
            // Mirror of the right-side handler: one Connecting message, then unsubscribe and set
            // up once Connected.
            if (instrument.State == Model.HearingInstrumentState.Connecting)
            {
                if (CurrentConnectionStatus != ConnectionProgressStatus.Connecting)
                {
                    SetConnectionStatus(ConnectionProgressStatus.Connecting, "Connecting...", Side.Left);
                }
            }
            else if (instrument.State == Model.HearingInstrumentState.Connected)
            {
                hearingSystem.HILeft.ConnectionProgressChanged -= HandleConnectionProgressChangedOnLeftHearingInstrument;
                await SetUpConnectedHearingInstrument(instrument);
            }
        }

        private void HandleTrustedBondRequired()
        {
            // The flag is set before the event is raised, so handlers that read
            // TrustedBondIsRequired already see true.
            TrustedBondIsRequired = true;
            TrustedBondRequired?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the HearingSystem.
        /// </summary>
        private void SetHearingSystem(Model.IHearingSystem newHearingSystem)
        {
            // Resubscribing is idempotent; this runs from the constructor, from
            // HandleHearingSystemChanged and after a successful discovery.
            hearingSystem = newHearingSystem;
            hearingModel.HearingSystemChanged -= HandleHearingSystemChanged;
            hearingModel.HearingSystemChanged += HandleHearingSystemChanged;
        }

        private void HandleHearingSystemChanged(object sender, Model.HearingSystemChangedEventArgs e)
        {
            SetHearingSystem(e.NewSystem);
        }

        private async void HandleDiscoverStateChanged(Model.ConnectionManagerDiscoverState discoverState, Model.ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            // When the link is established, Connecting is published for the sides chosen by
            // SetConnectionStatusToAvailableDevices; in a Bilateral configuration that means only
            // Available devices.
            if (discoverState == Model.ConnectionManagerDiscoverState.Established)
            {
                SetConnectionStatusToAvailableDevices(ConnectionProgressStatus.Connecting);
            }

            // Send idle status information to observers.
            if (discoverIdleStatus == Model.ConnectionManagerDiscoverIdleStatus.Succeeded)
            {
                // On success with at least one supported instrument, the service stops listening
                // to discovery events, adopts the current system, sets up each side that is
                // connecting or connected, stops the trusted bond timer and announces completion.
                if (hearingModel.CurrentHearingSystem.HILeft.IsHearingInstrumentSupported(featureConfiguration) ||
                    hearingModel.CurrentHearingSystem.HIRight.IsHearingInstrumentSupported(featureConfiguration))
                {
                    // After this, a later attempt must subscribe again, which
                    // TriggerDiscoveryAttempt and StartProcedure do.
                    connectionManager.DiscoverStateChanged -= HandleDiscoverStateChanged;
                    connectionManager.TrustedBondPhaseChanged -= HandleTrustedBondPhaseChanged;
                    connectionManager.DiscoverProgressChanged -= HandleDiscoverProgressChanged;

                    SetHearingSystem(hearingModel.CurrentHearingSystem);
                    if (hearingModel.CurrentHearingSystem.HILeft.State == Model.HearingInstrumentState.Connecting ||
                        hearingModel.CurrentHearingSystem.HILeft.State == Model.HearingInstrumentState.Connected)
                    {
                        await SetUpConnectedHearingInstrument(hearingModel.CurrentHearingSystem.HILeft);
                    }
                    if (hearingModel.CurrentHearingSystem.HIRight.State == Model.HearingInstrumentState.Connecting ||
                        hearingModel.CurrentHearingSystem.HIRight.State == Model.HearingInstrumentState.Connected)
                    {
                        await SetUpConnectedHearingInstrument(hearingModel.CurrentHearingSystem.HIRight);
                    }
                    StopTrustedBondPhaseTimer();
                    TrustedBondSetupCompleted?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // Unsupported instruments are disconnected and their configuration forgotten,
                    // then Searching is published for the configured sides.
                    await DisconnectOnUnsupportedHearingInstrumentConnected();
                    SetConnectionStatusToAvailableDevices(ConnectionProgressStatus.Searching);
                }
            }

            // These idle statuses raise DiscoveryAttemptFailedOrTimedOut, and Succeeded never
            // does. State and idle status are checked independently, so an Established state with
            // a TimedOut status both publishes Connecting and raises the failure event.
            if (discoverIdleStatus == Model.ConnectionManagerDiscoverIdleStatus.TimedOut ||
                discoverIdleStatus == Model.ConnectionManagerDiscoverIdleStatus.Failed ||
                discoverIdleStatus == Model.ConnectionManagerDiscoverIdleStatus.BluetoothStateOff ||
                discoverIdleStatus == Model.ConnectionManagerDiscoverIdleStatus.TrustedConnectionLost)
            {
                DiscoveryAttemptFailedOrTimedOut?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task DisconnectOnUnsupportedHearingInstrumentConnected()
        {
            // Stops following hearing-model changes first, so systems swapped in during disconnect
            // and reset do not replace hearingSystem. The subscription returns the next time
            // SetHearingSystem runs.
            hearingModel.HearingSystemChanged -= HandleHearingSystemChanged;
            // Disconnect.
            await connectionManager.DisconnectAsync();

            // Reset.
            await connectionManager.Reset(true, true);
            
            // Remove any configuration made on the unsupported device.
            hearingModel.CurrentHearingSystem.ForgetHearingSystemConfiguration();
            hearingModel.LiveHearingSystem.ForgetHearingSystemConfiguration();
            hearingSystem?.ForgetHearingSystemConfiguration();
        }

        #region Sound processor events
        private void HandleSoundProcessorConnecting(object sender, EventArgs e)
        {
            // The state event is raised before the Connecting status is published for the sender's
            // side.
            var side = ((IConnectionDevice) sender).Side;
            RaiseSoundProcessorStateChangedEvent(side);
            SetConnectionStatus(ConnectionProgressStatus.Connecting, "Connecting...",
                side);
        }

        private async void HandleConnectionChange(object sender, ConnectionChangedEventArgs e)
        {
            var soundProcessor = (IConnectionDevice) sender;
            RaiseSoundProcessorStateChangedEvent(soundProcessor.Side);
            // The mode is derived from the devices as they are now, before either branch changes
            // anything.
            var currentConnectionMode = GetCurrentConnectionMode();
            // 1. Check if it is disconnected
            if (!soundProcessor.Available)
            {
                // On disconnect, program enabling for that side is recomputed first. A processor
                // that is still connecting is reported as Connecting. Otherwise it is reported as
                // Disconnected, followed by Searching when the link was lost and Bluetooth is on.
                EnableDisableProgramsDependingOnConnectivityAndMixedInState(soundProcessor, currentConnectionMode, programRepository);
                if (soundProcessor.HasSoundProcessor && soundProcessor.State == SoundProcessorState.Connecting)
                {
                    SetConnectionStatus(ConnectionProgressStatus.Connecting, "Sound processor connecting...",
                        soundProcessor.Side);
                }
                else
                {
                    SetConnectionStatus(ConnectionProgressStatus.Disconnected, "Sound processor disconnected!",
                        soundProcessor.Side);
                    if (e.Reason == ConnectionChangeReason.ConnectionLost && IsBluetoothEnabled)
                    {
                        SetConnectionStatus(ConnectionProgressStatus.Searching, "Searching...", soundProcessor.Side);
                    }
                    SoundProcessorsReadyForRemoteConnectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            else if (hearingModel.CurrentHearingSystem.HILeft.IsHearingInstrumentSupported(featureConfiguration) ||
                     hearingModel.CurrentHearingSystem.HIRight.IsHearingInstrumentSupported(featureConfiguration))
            {
                // 2.Setup connection mode and sync programs
                ConnectionMode = currentConnectionMode;
                // Connected and supported: the derived mode is persisted (which may raise
                // ConnectionModeChanged) and the repository is initialized for this side. Then,
                // outside demo mode, the repository is synchronized and the initial model
                // recorded. Enabling runs after initialization, so it acts on the freshly loaded
                // programs.
                InitializeProgramRepositoryForSide(soundProcessor.Side, false);

                if (!settingsService.DemoMode)
                {
                    CheckForRepositorySynchronizationIssuesAndSynchronizeIfNeeded();
                    settingsService.InitialSoundProcessorModelSetup =
                        Constants.GetSoundProcessorModelFromDeviceModel(soundProcessor.Model);
                }

                EnableDisableProgramsDependingOnConnectivityAndMixedInState(soundProcessor, currentConnectionMode, programRepository);
                SetConnectionStatus(ConnectionProgressStatus.Connected, "Connected", soundProcessor.Side);

                SoundProcessorsReadyForRemoteConnectionChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // Neither instrument is supported: the service disconnects, forgets the
                // configuration and reports Searching for this side.
                await DisconnectOnUnsupportedHearingInstrumentConnected();
                SetConnectionStatus(ConnectionProgressStatus.Searching, "Searching...", soundProcessor.Side);
            }
        }

        /// <summary>
        /// Handles the active program changing event. This will raise and event carrying a message that
        /// a program is being changed.
        /// </summary>
        private void HandleActiveProgramChanging(object sender, EventArgs e)
        {
            ActiveProgramChanging?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the active program changed event and passes it on to the subscribers of this service.
        /// </summary>
        private void HandleActiveProgramChanged(object sender, ProgramChangedEventArgs e)
        {
            ActiveProgramChanged?.Invoke(this, e);
        }

        private void RaiseSoundProcessorStateChangedEvent(Side side)
        {
            // The device state is read at the moment the event is raised.
            SoundProcessorStateChanged?.Invoke(this,
                new SoundProcessorStateChangedEventArgs(side, Devices[side].State));
        }

        /// <summary>
        /// This methods ensures that the master sound processors active program is used for both sound processors.
        /// </summary>
        /// <param name="masterDevice"></param>
        private void InsureActiveProgramNumberSyncedOnBilateralConnect(IConnectionDevice masterDevice)
        {
            var rightSoundProcessorDevice = Devices[Side.Right];
            var leftSoundProcessorDevice = Devices[Side.Left];

            if (ConnectionMode == ConnectionMode.BilateralSync)
            {
                if (rightSoundProcessorDevice.ActiveProgramNumber != masterDevice.ActiveProgramNumber
                    || leftSoundProcessorDevice.ActiveProgramNumber != masterDevice.ActiveProgramNumber)
                {
                    ChangeProgram(masterDevice.ProgramId);
                }
            }
        }

        /// <summary>
        /// Handles the sound processor live listen mode started. Linked programs for the sounds processors on each side will be shown in the user interface.
        /// </summary>
        private void HandleSoundProcessorLiveListenModeStarted(object sender, EventArgs e)
        {
            HandleSoundProcessorLiveListenModeStartedOnSide(((IConnectionDevice)sender).Side);
        }

        /// <summary>
        /// Handles the sound processor live listen mode started for the sound processor that is connected to the side.
        /// </summary>
        /// <param name="side">The side that the sound processor is connected to.</param>
        private void HandleSoundProcessorLiveListenModeStartedOnSide(Side side)
        {
            lock (liveListenLock)
            {
                // Uses the side's own programs, or Both in either bilateral mode.
                var programSide = (side == Side.Left ? ProgramSide.Left : ProgramSide.Right);
                if (ConnectionMode == ConnectionMode.BilateralSync || ConnectionMode == ConnectionMode.Bilateral)
                {
                    programSide = ProgramSide.Both;
                }
                // Remembers the program active before streaming so the end handler can restore it.
                // SetUpConnectedHearingInstrument blanks this value when a processor is already
                // streaming at connect.
                if (side == Side.Left)
                {
                    activeProgramIdBeforeLiveListenModeLeftSp = Devices[side].ProgramId;
                }
                else if (side == Side.Right)
                {

                    activeProgramIdBeforeLiveListenModeRightSp = Devices[side].ProgramId;
                }

                // The shared repository is switched to PhoneStreaming for both sides before the
                // linked program is inserted, so the program is stored there and not in the
                // standard repository.
                programRepository.SwitchToRepository(ProgramRepositoryType.PhoneStreaming);
                var linkedProgram = Devices[side].GetLiveListenProgram(programSide);
                // With no linked program the repository stays switched, but the device keeps its
                // previous program id and no message is sent.
                if (linkedProgram != null)
                {
                    programRepository.Insert(linkedProgram);
                    Devices[side].ProgramId = linkedProgram.Id;
                    messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.LiveListenChange, Side = side });
                }
            }
        }

        /// <summary>
        /// Handles the sound processor live listen mode ended. The original program will be activated.
        /// </summary>
        private async void HandleSoundProcessorLiveListenModeEnded(object sender, EventArgs e)
        {
            using (await liveListenEndedLock.LockAsync())
            {
                var soundProcessor = (IConnectionDevice)sender;
                var side = soundProcessor.Side;
                // The mode is recomputed and persisted, which may raise ConnectionModeChanged.
                ConnectionMode = GetCurrentConnectionMode();
                var programSide = (side == Side.Left ? ProgramSide.Left : ProgramSide.Right);
                if (ConnectionMode == ConnectionMode.BilateralSync || ConnectionMode == ConnectionMode.Bilateral)
                {
                    programSide = ProgramSide.Both;
                }

                // The standard repository is restored and synchronized only when no processor is
                // still streaming; otherwise it stays on PhoneStreaming.
                if (!IsAnySoundProcessorInLiveListenMode())
                {
                    programRepository.SwitchToRepository(ProgramRepositoryType.Standard);
                    CheckForRepositorySynchronizationIssuesAndSynchronizeIfNeeded();
                }
                // A device that reports zero programs is disconnected (both sides when bilateral),
                // and discovery restarts with the stored identifiers so it can reconnect.
                if (soundProcessor.GetNumberOfPrograms() == 0)
                {
                    if (programSide == ProgramSide.Both)
                    {
                        foreach (var soundProcessorChannel in new[] { Side.Left, Side.Right })
                        {
                            // The end handler is detached from each device before it disconnects;
                            // SetUpConnectedHearingInstrument attaches it again on the next setup.
                            Devices[soundProcessorChannel].LiveListenModeEnded -= HandleSoundProcessorLiveListenModeEnded;
                            Devices[soundProcessorChannel].Disconnect();
                            messenger.Publish(new DeviceUpdateMessage(this)
                            {
                              Status = DeviceUpdateState.LiveListenChange,
                              Side = soundProcessorChannel
                            }); 
                        }
                    }
                    else
                    {
                        // For a single side the message goes out before the disconnect, the
                        // reverse of the order in the both-sides branch.
                        messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.LiveListenChange, Side = soundProcessor.Side });
                        soundProcessor.Disconnect(); 
                    }

                    StartDetecting(ConnectionServiceHelper.GetGuidFromIdentifier(settingsService.GetSoundProcessorIdentifier(Side.Left)), 
                        ConnectionServiceHelper.GetGuidFromIdentifier(settingsService.GetSoundProcessorIdentifier(Side.Right)));
                }
                else
                {
                    // Restores the program saved at stream start. An empty value, as set when
                    // streaming was already active at connect, falls back to selecting by the
                    // device's active program number.
                    var currentActiveProgramId = (side == Side.Right? activeProgramIdBeforeLiveListenModeRightSp : activeProgramIdBeforeLiveListenModeLeftSp);
                    if (String.IsNullOrEmpty(currentActiveProgramId))
                    {
                        SelectActiveProgramInDevice(soundProcessor, ConnectionMode, programRepository);
                    }
                    else
                    {
                         Devices[side].ProgramId = currentActiveProgramId;
                    }
                    messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.LiveListenChange, Side = soundProcessor.Side });
                }
            }
        }

        /// <summary>
        /// Event handler for the sound processor that the mix-in mode has changed.
        /// </summary>
        private void HandleSoundProcessorMixInStateChanged(object sender, EventArgs e)
        {
            var soundProcessor = (IConnectionDevice)sender;
            // Mix-in mode affects only wireless programs, so enabling is recomputed before
            // MixInModeChanged is raised.
            EnableDisableProgramsDependingOnConnectivityAndMixedInState(soundProcessor, ConnectionMode, programRepository);
            MixInModeChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        private async Task SetUpConnectedHearingInstrument(Model.IHearingInstrument hearingInstrument)
        {
            var side = hearingInstrument.Side.GetSoundProcessorSide();
            IConnectionDevice soundProcessor = Devices[side];
            {
                // Only a device that is not yet Available is set up, so calling this again for an
                // available device does nothing.
                if (!soundProcessor.Available)
                {
                    await soundProcessor.SetHearingInstrument(hearingInstrument, settingsService.DemoMode);
                    // Handlers are detached before repository initialization and attached after
                    // it, so events raised during initialization are not handled here.
                    // Remove-then-add also prevents duplicate subscriptions across repeated
                    // setups.
                    soundProcessor.Connecting -= HandleSoundProcessorConnecting;
                    soundProcessor.ConnectionChanged -= HandleConnectionChange;
                    soundProcessor.LiveListenModeStarted -= HandleSoundProcessorLiveListenModeStarted;
                    soundProcessor.LiveListenModeEnded -= HandleSoundProcessorLiveListenModeEnded;
                    soundProcessor.MixInModeChanged -= HandleSoundProcessorMixInStateChanged;
                    // Repository initialization and synchronization run only for Connected. A
                    // Connecting instrument gets them later, when ConnectionChanged reports the
                    // device as available.
                    if (hearingInstrument.State == Model.HearingInstrumentState.Connected)
                    {
                        InitializeProgramRepositoryForSide(side, false);
                    }
                    soundProcessor.Connecting += HandleSoundProcessorConnecting;
                    soundProcessor.ConnectionChanged += HandleConnectionChange;
                    soundProcessor.LiveListenModeStarted += HandleSoundProcessorLiveListenModeStarted;
                    soundProcessor.LiveListenModeEnded += HandleSoundProcessorLiveListenModeEnded;
                    soundProcessor.MixInModeChanged += HandleSoundProcessorMixInStateChanged;
                    if (!settingsService.DemoMode)
                    {
                        if (hearingInstrument.State == Model.HearingInstrumentState.Connected)
                        {
                            CheckForRepositorySynchronizationIssuesAndSynchronizeIfNeeded();
                        }
                    }

                    // Mapping: Connecting gives Connecting, Connected gives Connected, and any
                    // other state gives Searching.
                    var connectionStatus = ConnectionProgressStatus.Searching;
                    switch (hearingInstrument.State)
                    {
                        case Model.HearingInstrumentState.Connecting:
                            connectionStatus = ConnectionProgressStatus.Connecting;
                            break;
                        case Model.HearingInstrumentState.Connected:
                            connectionStatus = ConnectionProgressStatus.Connected;
                            break;
                    }

                    EnableDisableProgramsDependingOnConnectivityAndMixedInState(soundProcessor, ConnectionMode, programRepository);

                    // Debug text built from the enum name, serial and side, for example "Connected
                    // to <serial> on Left side.".
                    SetConnectionStatus(connectionStatus,
                        $"{connectionStatus} to {hearingInstrument.Info.SerialNumber} on {side} side.", side);

                    // A processor already streaming at setup gets live-listen handling. Its saved
                    // program id is then blanked, so when streaming ends the program is selected
                    // by number.
                    if (soundProcessor.IsInLiveListenMode)
                    {
                        HandleSoundProcessorLiveListenModeStartedOnSide(side);
                        switch (side)
                        {
                            case Side.Right:
                                activeProgramIdBeforeLiveListenModeRightSp = string.Empty;
                                break;
                            case Side.Left:
                                activeProgramIdBeforeLiveListenModeLeftSp = string.Empty;
                                break;
                        }
                    }
                }
            }
        }

        private void CheckForRepositorySynchronizationIssuesAndSynchronizeIfNeeded()
        {
            lock (repositorySynchronizationLock)
            {
                var synchronizationIssuesRight = new List<SynchronizationIssue>();
                var synchronizationIssuesLeft = new List<SynchronizationIssue>();
                // Issues are gathered only for available sides and only while nothing is
                // streaming. With live listen on, both lists stay empty and nothing is
                // synchronized.
                if (Devices[Side.Right].Available && !IsAnySoundProcessorInLiveListenMode())
                {
                    synchronizationIssuesRight.AddRange(RepositorySynchronizer.FindSynchronizationIssues(Devices[Side.Right], ConnectionMode, settingsService, programRepository));
                }
                if (Devices[Side.Left].Available && !IsAnySoundProcessorInLiveListenMode())
                {
                    synchronizationIssuesLeft.AddRange(RepositorySynchronizer.FindSynchronizationIssues(Devices[Side.Left], ConnectionMode, settingsService, programRepository));
                }

                // A program-count or program-type mismatch on either side leads to a full
                // synchronization of both sides. Other issue kinds on their own lead to nothing.
                if (synchronizationIssuesRight.Contains(SynchronizationIssue.MismatchProgramsNumber)
                    || synchronizationIssuesRight.Contains(SynchronizationIssue.MismatchProgramType)
                    || synchronizationIssuesLeft.Contains(SynchronizationIssue.MismatchProgramsNumber)
                    || synchronizationIssuesLeft.Contains(SynchronizationIssue.MismatchProgramType))
                {
                    // REPROGRAM ALL SO IT SYNCS WITH HOW IT IS IN THE OTHER DEVICE OR FIX DEV MODE AND MIXLEVELS
                    SynchronizeRepository();

                    // Notify in case they have plus programs 
                    if (programRepository.Programs.Any(x => x.ProgramType == ProgramType.Plus || x.ProgramType == ProgramType.PlusStreaming))
                    {
                        // The full-sync notice is sent only when Plus or PlusStreaming programs
                        // exist.
                        messenger.Publish(new ConnectStatusMessage(this)
                        {
                            Status = ConnectionProgressStatus.SynchronizationPerformed,
                            DebugText = "Synchronization performed",
                            Side = Side.Unknown
                        });
                    }
                }
                else if (synchronizationIssuesRight.Contains(SynchronizationIssue.MismatchLastFittingId)
                         || synchronizationIssuesRight.Contains(SynchronizationIssue.MismatchSerialNumber)
                         || synchronizationIssuesLeft.Contains(SynchronizationIssue.MismatchLastFittingId)
                         || synchronizationIssuesLeft.Contains(SynchronizationIssue.MismatchSerialNumber)
                         )
                {
                    // APPEND NEW SERIAL NUMBER TO EXISTING PROGRAMS, UPDATE LAST FITTING ID
                    if (synchronizationIssuesRight.Any())
                    {
                        // A side qualifies if it has any issue, not only the two mismatch kinds.
                        // For example, a right fitting-id mismatch plus a left
                        // ProgramFeatureUpdated only: both sides are partially synchronized.
                        SynchronizeRepository(Devices[Side.Right], false);
                    }
                    if (synchronizationIssuesLeft.Any())
                    {
                        SynchronizeRepository(Devices[Side.Left], false);
                    }
                    
                    // Notify in case they have plus programs or the initial sound processor type is different from the connected type
                    if (programRepository.Programs.Any(x => x.ProgramType == ProgramType.Plus || x.ProgramType == ProgramType.PlusStreaming) 
                        || synchronizationIssuesRight.Contains(SynchronizationIssue.ProgramFeatureUpdated)
                        || synchronizationIssuesLeft.Contains(SynchronizationIssue.ProgramFeatureUpdated))
                    {
                        // Sent when Plus-type programs exist or either side reported
                        // ProgramFeatureUpdated.
                        messenger.Publish(new ConnectStatusMessage(this)
                        {
                            Status = ConnectionProgressStatus.SynchronizationPerformedNoProgramChanged,
                            DebugText = "Synchronization detected, no program changed",
                            Side = Side.Unknown
                        });
                    }
                }
            }
        }

        private void SynchronizeRepository()
        {
            try
            {
                // Started is raised first and Ended in the finally block, so listeners get the
                // closing event even if synchronization throws. RefittingFinished is published
                // only on success.
                RepositorySynchronizationStarted?.Invoke(this, EventArgs.Empty);

                messenger.Publish(new ConnectStatusMessage(this)
                {
                    Status = ConnectionProgressStatus.RefittingStarted,
                    DebugText = ""
                });

                // Right is synchronized before left, each only if available.
                if (Devices[Side.Right].Available)
                {
                    SynchronizeRepository(Devices[Side.Right], true);
                }

                if (Devices[Side.Left].Available)
                {
                    SynchronizeRepository(Devices[Side.Left], true);
                }

                // After synchronization the active program is reselected for both devices, whether
                // or not they are available.
                SelectActiveProgramInDevice(Devices[Side.Right], ConnectionMode, programRepository);
                SelectActiveProgramInDevice(Devices[Side.Left], ConnectionMode, programRepository);


                messenger.Publish(new ConnectStatusMessage(this)
                {
                    Status = ConnectionProgressStatus.RefittingFinished,
                    DebugText = ""
                });
            }
            finally
            {
                RepositorySynchronizationEnded?.Invoke(this, EventArgs.Empty);
            }
        }

        private static void SelectActiveProgramInDevice(IConnectionDevice device, ConnectionMode connectionMode,
            IProgramRepository programRepository)
        {
            // The program side comes from the device side and the connection mode.
            var programSide = ConnectionServiceHelper.GetProgramSideFromSoundProcessorSide(device.Side, connectionMode);
            var activeProgramNumber = device.ActiveProgramNumber;

            // The first program whose number equals the device's active number, on the matching
            // side and of a base type (Original, Streaming or LiveListen). Plus variants are never
            // picked here.
            var activeProgram = programRepository.Programs.FirstOrDefault(x =>
                x.ProgramNumber == activeProgramNumber
                && x.Side == programSide
                && (x.ProgramType == ProgramType.Original || x.ProgramType == ProgramType.Streaming || x.ProgramType == ProgramType.LiveListen));
            if (activeProgram != null)
            {
                // Every program is deactivated and saved before the match is marked active, so
                // afterwards exactly one program in the repository is flagged active.
                foreach (var existingProgram in programRepository.Programs)
                {
                    existingProgram.IsActive = false;
                    programRepository.Update(existingProgram);
                }

                device.ProgramId = activeProgram.Id;
                activeProgram.IsActive = true;
                programRepository.Update(activeProgram);
            }
            else
            {
                // With no match, the device's program id is cleared and the repository flags are
                // left untouched.
                device.ProgramId = string.Empty;
            }
        }

        private void SynchronizeRepository(IConnectionDevice connectionDevice, bool isFullSynchronization)
        {
            // The mode is read when the call is made and passed to the synchronizer.
            RepositorySynchronizer.Synchronize(connectionDevice, ConnectionMode, settingsService, programRepository,
                locationRepository, isFullSynchronization);
        }

        // Do not allow this method to be called for both side in paraellel, as careless user interaction
        // can cause this to be called while its running already. 
        private void InitializeProgramRepositoryForSide(Side side, bool isRefitted)
        {
            
            lock (initializeProgramRepositoryLock)
            {
                var device = Devices[side];
                // A device that is streaming gets live-listen handling instead of initialization,
                // and in that path the reset event is not set.
                if (device.Available && device.IsInLiveListenMode)
                {
                    HandleSoundProcessorLiveListenModeStartedOnSide(device.Side);
                    return;
                }

                var currentConnectionMode = ConnectionMode;

                // The demo or standard repository is selected before initialization.
                programRepository.SwitchToRepository(settingsService.DemoMode
                    ? ProgramRepositoryType.Demo
                    : ProgramRepositoryType.Standard);

                RepositorySynchronizer.InitializeProgramRepositoryForSide(device, currentConnectionMode, settingsService,
                    programRepository, locationRepository, isRefitted);

                if (settingsService.DemoMode)
                {
                    // Runs when no program has a parent id, which includes an empty repository
                    // (All is true on an empty set, and Select then yields nothing). Each program
                    // gets a Plus or PlusStreaming twin built with the original's id, an empty
                    // parent id and the demo icon at the program's position.
                    if (programRepository.Programs.All(p => string.IsNullOrEmpty(p.ParentId)))
                    {
                        List<Program> originalPrograms = programRepository.Programs.Select(
                            (program, i) =>
                                new Program(program.Name, program.LinkTag, program.Side, program.ProgramNumber,
                                    Helpers.IconHelper.DEMO_UDP_DEFAULT_ICON_PATH_LIST[i],
                                    0, 0, 0,
                                    id: program.Id, isDemo: program.IsDemo, programType: ProgramType.Original,
                                    parentProgramId: "")
                                {
                                    ProgramType = program.ProgramType == ProgramType.Original
                                        ? ProgramType.Plus
                                        : ProgramType.PlusStreaming,
                                    BackgroundNoiseReduction = program.BackgroundNoiseReduction,
                                    ImpulseNoiseReduction = program.ImpulseNoiseReduction,
                                    Enabled = true
                                }).ToList();

                        IPresetRepository presetRepository = Mvx.IoCProvider.Resolve<IPresetRepository>();
                        foreach (Program program in originalPrograms)
                        {
                            // Tone and noise settings come from the first preset for the program's
                            // name that is not named "Default". Without one, ActivePresetId is -1
                            // and the levels stay 0.
                            IPreset presetInfo =
                                presetRepository.GetPresets(program.Name)
                                    .FirstOrDefault(p => p.Name != "Default");
                            if (presetInfo != null)
                            {
                                program.BassLevel = presetInfo.BassOffSet;
                                program.MiddleLevel = presetInfo.MidOffset.Value;
                                program.TrebleLevel = presetInfo.TrebleOffset;
                                program.BackgroundNoiseReduction = presetInfo.BackgroundNoiseReduction;
                                program.ImpulseNoiseReduction = presetInfo.ImpulseNoiseReduction;
                                program.ActivePresetId = presetInfo.Id;
                            }
                            else
                            {
                                program.ActivePresetId = -1;
                            }

                            programRepository.Insert(program);
                        }
                    }
                }

                // After initialization the active program is selected, ProgramDidChange is
                // published, and the reset event releases any HandleLocationChangeAsync waiter.
                SelectActiveProgramInDevice(device, currentConnectionMode, programRepository);
                messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.ProgramDidChange });
                initializeRepositoryManualResetEvent.Set();
            }
        }

        private void EnableDisableProgramsDependingOnConnectivityAndMixedInState(IConnectionDevice soundProcessor, ConnectionMode connectionMode, IProgramRepository programRepository)
        {
            var side = soundProcessor.Side;
            var programsSide = ConnectionServiceHelper.GetProgramSideFromSoundProcessorSide(soundProcessor.Side, connectionMode);
            bool shouldEnableRegularPrograms;
            bool shouldEnableWirelessPrograms;
            var programs = programRepository.Programs.Where(program => program.Side == programsSide).ToList();

            // Bilateral table: neither available means all off. Both available means regular
            // programs on and wireless programs on unless the master is in mix-in. Only the other
            // side available means regular on and wireless on unless that side is in mix-in. Only
            // this side available means regular on and wireless on unless this side is in mix-in.
            if (connectionMode == ConnectionMode.Bilateral || connectionMode == ConnectionMode.BilateralSync)
            {
                var otherSoundProcessor = Devices[side.GetOppositeSide()];
                if (!soundProcessor.Available && !otherSoundProcessor.Available)
                {
                    shouldEnableRegularPrograms = false;
                    shouldEnableWirelessPrograms = false; // just before switched to both side programs and now change back
                }
                else if (soundProcessor.Available && otherSoundProcessor.Available)
                {
                    shouldEnableRegularPrograms = true;
                    shouldEnableWirelessPrograms = !Devices[GetMasterSide()].IsInMixInMode; //should be wireless enabled?
                }
                else if (!soundProcessor.Available && otherSoundProcessor.Available) // Left off right on
                {
                    shouldEnableRegularPrograms = true; // we are bilateral mode so enable regular programs
                    shouldEnableWirelessPrograms = !otherSoundProcessor.IsInMixInMode;
                }
                else
                {
                    shouldEnableRegularPrograms = soundProcessor.Available; // Left on right off
                    shouldEnableWirelessPrograms = soundProcessor.Available && !soundProcessor.IsInMixInMode;
                }
            }
            else
            {
                // Unilateral: everything follows this device's availability, and wireless programs
                // also require mix-in off. For example, available with mix-in on gives regular
                // enabled and wireless disabled.
                shouldEnableRegularPrograms = soundProcessor.Available;
                shouldEnableWirelessPrograms = soundProcessor.Available && !soundProcessor.IsInMixInMode;
            }

            // Only the Enabled flags of the listed program objects change here; no repository
            // Update is called.
            foreach (var program in programs.Where(p => !p.IsWireless))
            {
                program.Enabled = shouldEnableRegularPrograms;
            }
            foreach (var program in programs.Where(p => p.IsWireless))
            {
                program.Enabled = shouldEnableWirelessPrograms;
            }
        }

        private void SetConnectionStatus(ConnectionProgressStatus status, string debugText, Side side)
        {
            // Keep track of connection status for use in other areas in a flash.
            CurrentConnectionStatus = status;
            // A Connected status records the family resolved from that side's device model.
            if (status == ConnectionProgressStatus.Connected)
            {
                settingsService.LastConnectedSoundProcessorFamily =
                    Helpers.SoundProcessorTypeHelper.ResolveFromDeviceModel(Devices[side].Model);
            }
            // Left compares with the left status; Right and Unknown compare with the right status.
            // If they are equal, the method returns without publishing or touching the timer,
            // though CurrentConnectionStatus has already been updated. For example, right is
            // Searching and then Searching arrives on Unknown: nothing is published.
            if ((side == Side.Left ? CurrentConnectionStatusLeft : CurrentConnectionStatusRight) == status)
            {
                return;
            }

            // Side.Unknown updates neither per-side field.
            if (side == Side.Left)
            {
                CurrentConnectionStatusLeft = status;
            }
            if (side == Side.Right)
            {
                CurrentConnectionStatusRight = status;
            }

            // The message carries the overall status together with the side passed in.
            messenger.Publish(new ConnectStatusMessage(this)
            {
                Status = CurrentConnectionStatus,
                DebugText = debugText,
                Side = side
            });

            switch (CurrentConnectionStatus)
            {
                case ConnectionProgressStatus.Searching:
                case ConnectionProgressStatus.Disconnected:
                case ConnectionProgressStatus.BluetoothStateOff:
                    // Each of these statuses re-arms the timer and discards older timeouts, so
                    // only the latest counts: 3 s with Bluetooth off, otherwise 13 s.
                    diagnosticProgressTimer.Timeout -= HandleDiagnosticProgressTimerElapse;
                    diagnosticProgressTimer.Timeout += HandleDiagnosticProgressTimerElapse;
                    diagnosticProgressTimer.SetTimeoutAndDiscardOldTimeouts(!IsBluetoothEnabled
                        ? TimeSpan.FromMilliseconds(DETECTION_INTERVAL_IN_MILLISECONDS_WHEN_BLUETOOTH_OFF)
                        : TimeSpan.FromMilliseconds(DETECTION_INTERVAL_IN_MILLISECONDS));
                    break;

                case ConnectionProgressStatus.Connected:
                    // 1. if system is bilateral and both sound processors are available then stop diagnostic timer
                    var hearingSystemConfig = hearingSystem.GetHearingSystemConfiguration();
                    // The timer is disarmed for a bilateral configuration only when both devices
                    // are available. A bilateral system with one side connected keeps the timer
                    // running.
                    if (hearingSystemConfig == Model.HearingSystemConfiguration.Bilateral &&
                        Devices[Side.Left].Available && Devices[Side.Right].Available)
                    {
                        diagnosticProgressTimer.Timeout -= HandleDiagnosticProgressTimerElapse;
                        diagnosticProgressTimer.DiscardOldTimeouts();
                    }
                    // 2. if system is unilateral right or left and that sound processor is available then stop diagnostic timer
                    else if (hearingSystemConfig == Model.HearingSystemConfiguration.Left ||
                             hearingSystemConfig == Model.HearingSystemConfiguration.Right)
                    {
                        // For a single-sided configuration, any Connected status disarms the
                        // timer.
                        diagnosticProgressTimer.Timeout -= HandleDiagnosticProgressTimerElapse;
                        diagnosticProgressTimer.DiscardOldTimeouts();
                    }

                    break;
            }
        }

        private async void HandleBluetoothStateChanged(BLE.BLEState state)
        {
            if (state == BLE.BLEState.On)
            {
                // Turning on reconnects using the cached identifiers; BluetoothStateChanged is
                // raised only after Connect completes.
                await Connect();
            }
            else
            {
                // Setup for later re-use of cached program repositories
                programRepository.SwitchToRepository(ProgramRepositoryType.Standard);

                // Any state other than On switches back to the standard repository, signals a
                // live-listen change for no particular side and publishes BluetoothStateOff.
                messenger.Publish(new DeviceUpdateMessage(this)
                {
                    Status = DeviceUpdateState.LiveListenChange,
                    Side = Side.Unknown
                });

                SetConnectionStatus(ConnectionProgressStatus.BluetoothStateOff, "The bluetooth hardware is turned off.",
                    Side.Unknown);
            }

            BluetoothStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Eventhandler for when the phone has been forced to UnPair on an OS level
        /// </summary>
        private void HandlePairingChangedAtOsLevel(object sender, EventArgs e)
        {
            // After an OS-level unpair, both stored identifiers are cleared, so later connects
            // have no stored identifier to target.
            if (pairingProvider.Configuration == PairingConfiguration.NotPaired)
            {
                settingsService.SetSoundProcessorIdentifier(Side.Left, string.Empty);
                settingsService.SetSoundProcessorIdentifier(Side.Right, string.Empty);
            }
        }

        /// <summary>
        /// Gets the current connection mode.
        /// </summary>
        /// <returns>The current connection mode.</returns>
        private ConnectionMode GetCurrentConnectionMode()
        {
            if (Devices[Side.Left].Available && Devices[Side.Right].Available)
            {
                // With both sides available, the mode is BilateralSync if either device has
                // control sync, and it is downgraded to Bilateral when program counts or types
                // differ.
                var connectionMode = Devices[Side.Left].ControlSyncEnabled || Devices[Side.Right].ControlSyncEnabled
                    ? ConnectionMode.BilateralSync
                    : ConnectionMode.Bilateral;

                if (connectionMode == ConnectionMode.BilateralSync && !DoSoundProcessorsHaveSameNumberAndAndSameProgramTypes())
                {
                    return ConnectionMode.Bilateral;
                }

                return connectionMode;
            }
            else
            {
                // Otherwise the first device (left, then right) with a bimodal pair decides from
                // its own control-sync flag. If there is none, the mode is Unilateral.
                foreach (var side in new[] { Side.Left, Side.Right })
                {
                    if (Devices[side] != null)
                    {
                        if (Devices[side].HasBimodalPair)
                        {
                            var connectionMode = Devices[side].ControlSyncEnabled
                                ? ConnectionMode.BilateralSync
                                : ConnectionMode.Bilateral;

                            if (connectionMode == ConnectionMode.BilateralSync &&
                                !DoSoundProcessorsHaveSameNumberAndAndSameProgramTypes())
                            {
                                return ConnectionMode.Bilateral;
                            }

                            return connectionMode;
                        }
                    }
                }
            }

            return ConnectionMode.Unilateral;
        }

        /// <summary>
        /// Checks if both sound processors has the same number of programs and same program types.
        /// This should only be called when both sound processors are connected 
        /// </summary>
        private bool DoSoundProcessorsHaveSameNumberAndAndSameProgramTypes()
        {
            if (Devices[Side.Right].Available && Devices[Side.Left].Available)
            {
                // While either side is streaming, the program lists are treated as matching.
                if (IsAnySoundProcessorInLiveListenMode())
                {
                    return true;
                }

                if (Devices[Side.Right].GetNumberOfPrograms() != Devices[Side.Left].GetNumberOfPrograms())
                {
                    return false;
                }

                IList<string> rightSoundProcessorProgramTypes = Devices[Side.Right].GetProgramTypesOrderByProgramNumber();
                IList<string> leftSoundProcessorProgramTypes = Devices[Side.Left].GetProgramTypesOrderByProgramNumber();

                // Types are compared pairwise in program-number order. For example, left [A, B, C]
                // and right [A, C, B] differ at index 1, giving false.
                for (int i = 0; i < rightSoundProcessorProgramTypes.Count; i++)
                {
                    if (rightSoundProcessorProgramTypes[i] != leftSoundProcessorProgramTypes[i])
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                // Without both devices, only the counts of Original programs per side in the
                // repository are compared. For example, 3 right and 3 left gives true even if the
                // types differ, and 0 and 0 also gives true.
                var programsForRightSide = programRepository.Programs.Where(p => p.Side == ProgramSide.Right && p.ProgramType == ProgramType.Original);
                var programsForleftSide = programRepository.Programs.Where(p => p.Side == ProgramSide.Left && p.ProgramType == ProgramType.Original);

                return programsForRightSide.Count() == programsForleftSide.Count();
            }
        }

        private SoundProcessorFamily GetSoundProcessorFamilyFromCachedDetectInformation()
        {
            // Left detect information takes priority over right.
            if (cachedLeftDetectInformation != null) 
            {
                return Constants.GetSoundProcessorFamilyFromSoundProcessorModel(Constants.GetSoundProcessorModelFromDeviceModel(cachedLeftDetectInformation.Model));
            }

            if (cachedRightDetectInformation != null)
            {
                return Constants.GetSoundProcessorFamilyFromSoundProcessorModel(Constants.GetSoundProcessorModelFromDeviceModel(cachedRightDetectInformation.Model));
            }

            return SoundProcessorFamily.Unknown;
        }

        private void HandleDiscoverProgressChanged(double discoverProgress)
        {
            // Only fractional progress strictly between 0 and 1 publishes Connecting, on the
            // Unknown side; 0 and 1 are ignored.
            if (discoverProgress > 0.0 && discoverProgress < 1.0)
            {
                SetConnectionStatus(ConnectionProgressStatus.Connecting, "Connecting", Side.Unknown);
            }
        }

        private IConnectionDevice GetDevice(Side side)
        {
            switch (side)
            {
                case Side.Right:
                {
                    return Devices[Side.Right];
                }
                case Side.Left:
                {
                    return Devices[Side.Left];
                }
                default:
                    // Any side other than Left or Right, including Unknown, throws.
                    throw new ArgumentException($"{nameof(Side)}:{side} is not valid argument!");
            }
        }

        public event EventHandler<FirmwareUpdateProgressChangedEventArgs> UpdateProgressChanged;
        public event EventHandler PercentageCompleteChanged;

        /// <summary>
        /// Gets a value indicating whether [firmware upgrade is in progress].
        /// </summary>
        /// <value>
        /// <c>true</c> if FirmwareUpgradeIsInProgress; otherwise, <c>false</c>.
        /// </value>
        public bool FirmwareUpgradeIsInProgress { get; private set; }

        /// <summary>
        /// Gets the completed percentage of the firmware upgrade.
        /// </summary>
        public int PercentageComplete
        {
            get => percentageComplete;
            // Raises PercentageCompleteChanged only on a real change, so setting 0 while already 0
            // is silent.
            private set
            {
                if (percentageComplete != value)
                {
                    percentageComplete = value;
                    PercentageCompleteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Performs the firmware update for the sound processor on the given side.
        /// </summary>
        public async Task PerformUpdateAsync(Side side)
        {
            // Do not trigger if in demo mode
            if (settingsService.DemoMode)
            {
                // Demo mode simulates the update without touching any device.
                await PerformUpdateOnDemoSoundProcessorAsync(side);
                return;
            }

            var soundProcessor = Devices[side];
            if (soundProcessor.Available)
            {
                // No update available: the method returns silently and raises no event.
                if (!IsFirmwareUpdateAvailable(side))
                {
                    // Do nothing as caller should only send Start for sound processors for which
                    // firmware upgrade should be performed.
                    return;
                }

                // The manager is created on first use and reused afterwards.
                if (firmwareUpdateManager == null)
                {
                    firmwareUpdateManager = initializeFirmwareUpdateManager();
                }

                // Handlers are attached only for this update and detached in the finally block.
                firmwareUpdateManager.FirmwareUpdateManagerStateChanged -= HandleFirmwareUpdateStateChanged;
                firmwareUpdateManager.FirmwareUpdateProgressChanged -= HandleFirmwareUpdateProgressChanged;
                firmwareUpdateManager.FirmwareUpdateRecoveryRequired -= HandleFirmwareUpdateRecoveryRequired;

                firmwareUpdateManager.FirmwareUpdateManagerStateChanged += HandleFirmwareUpdateStateChanged;
                firmwareUpdateManager.FirmwareUpdateProgressChanged += HandleFirmwareUpdateProgressChanged;
                firmwareUpdateManager.FirmwareUpdateRecoveryRequired += HandleFirmwareUpdateRecoveryRequired;

                try
                {
                    FirmwareUpgradeIsInProgress = true;
                    PercentageComplete = 0;

                    UpdateProgressChanged?.Invoke(this,
                        new FirmwareUpdateProgressChangedEventArgs(Enumerations.FirmwareUpdateProgress.Started));

                    // The firmware comes from the embedded bundle that IsFirmwareUpdateAvailable
                    // also reads.
                    FirmwareUpdateData firmwareUpdateData = GetFirmwareUpdateDataForSoundProcessor(soundProcessor);

                    await firmwareUpdateManager.ApplyFirmwareUpdateAsync(soundProcessor.Hiid, firmwareUpdateData);

                    // Success resets the flag and percentage and raises Finished. On failure,
                    // PercentageComplete keeps its last value.
                    FirmwareUpgradeIsInProgress = false;
                    PercentageComplete = 0;

                    UpdateProgressChanged?.Invoke(this, new FirmwareUpdateProgressChangedEventArgs(Enumerations.FirmwareUpdateProgress.Finished));

                    // Both returns skip the NotPerformed event at the end; the finally block still
                    // runs first.
                    return;
                }
                catch (Exception e)
                {
                    FirmwareUpgradeIsInProgress = false;
                    UpdateProgressChanged?.Invoke(this, new FirmwareUpdateProgressChangedEventArgs(Enumerations.FirmwareUpdateProgress.Failed));
                    exceptionTrackingService.TrackException(e,
                        new Dictionary<string, string>
                        {
                            {"Failed to perform firmware update: ", e.Message ?? ""},
                            {"Where", "ConnectionService.IFirmwareUpdateService: PerformUpdateAsync"}
                        }, ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(e), "Exception.txt"));
                    return;
                }
                finally
                {
                    firmwareUpdateManager.FirmwareUpdateManagerStateChanged -= HandleFirmwareUpdateStateChanged;
                    firmwareUpdateManager.FirmwareUpdateProgressChanged -= HandleFirmwareUpdateProgressChanged;
                    firmwareUpdateManager.FirmwareUpdateRecoveryRequired -= HandleFirmwareUpdateRecoveryRequired;
                }
            }

            // Reached only when the device is unavailable.
            FirmwareUpgradeIsInProgress = false;
            UpdateProgressChanged?.Invoke(this, new FirmwareUpdateProgressChangedEventArgs(Enumerations.FirmwareUpdateProgress.NotPerformedSoundProcessorDisconnected));
        }

        /// <summary>
        /// Gets the firmware count.
        /// </summary>
        /// <returns>A value of 0, 1 or 2.</returns>
        public int FirmwareCount()
        {
            // Counts the sides that have an update available, giving 0, 1 or 2.
            bool rightFirmwareUpdateAvailable = IsFirmwareUpdateAvailable(Side.Right);
            bool leftFirmwareUpdateAvailable = IsFirmwareUpdateAvailable(Side.Left);

            if (rightFirmwareUpdateAvailable && leftFirmwareUpdateAvailable)
            {
                return 2;
            }
            if (rightFirmwareUpdateAvailable || leftFirmwareUpdateAvailable)
            {
                return 1;
            }

            return 0;
        }

        private async Task PerformUpdateOnDemoSoundProcessorAsync(Side side)
        {
            FirmwareUpgradeIsInProgress = true;
            UpdateProgressChanged?.Invoke(this, new FirmwareUpdateProgressChangedEventArgs(Enumerations.FirmwareUpdateProgress.Started));

            // 101 steps from 0 to 100 with a 400 ms pause each, so the simulation takes about 40
            // s.
            for (var i = 0; i <= 100; i++)
            {
                PercentageComplete = i;
                await Task.Delay(400);
            }

            if (side == Side.Left)
            {
                firmwareUpgradePerformedOnLeftSideInDemoMode = true;
            }
            else
            {
                // Any side other than Left, including Unknown, marks the right side.
                firmwareUpgradePerformedOnRightSideInDemoMode = true;
            }
            FirmwareUpgradeIsInProgress = false;
            PercentageComplete = 0;

            UpdateProgressChanged?.Invoke(this, new FirmwareUpdateProgressChangedEventArgs(Enumerations.FirmwareUpdateProgress.Finished));
        }

        void HandleFirmwareUpdateRecoveryRequired(Model.FirmwareUpdateRecoveryInfo firmwareUpdateRecoveryInfo)
        {
            // NOTE: No recovery has been implemented, so this method should never be called.
            // In case it is called, a NotImplementedException is created and tracked via the 
            // exception tracking service.
            var ex = new NotImplementedException("HandleFirmwareUpdateRecoveryRequired occured");
            exceptionTrackingService.TrackException(ex,
                new Dictionary<string, string>
                {
                    {"FirmwareUpdateRecoveryInfo:", ex.Message ?? ""},
                    {"Side:", firmwareUpdateRecoveryInfo.Side.ToString() ?? ""},
                    {"CriticalChangesMade:", firmwareUpdateRecoveryInfo.CriticalChangesMade.ToString() ?? ""},
                    {"IsInDFUMode:", firmwareUpdateRecoveryInfo.IsInDFUMode.ToString() ?? ""},
                    {"Where", "ConnectionService.FirmwareUpdate: HandleFirmwareUpdateRecoveryRequired"},
                    {"Issue", "Exception, see exception message for information."}
                },
                ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(ex), "Exception.txt"));
        }

        void HandleFirmwareUpdateProgressChanged(Model.FirmwareUpdateProgress firmwareUpdateProgress)
        {
            // The fraction is scaled and truncated; for example, 0.457 gives 45.
            PercentageComplete = (int)(firmwareUpdateProgress.PercentageCompleted * 100);
        }

        void HandleFirmwareUpdateStateChanged(Model.FirmwareUpdateManagerState firmwareUpdateManagerState)
        {
        }

        private static FirmwareUpdateData GetFirmwareUpdateDataForSoundProcessor(IConnectionDevice soundProcessor)
        {
            // The resource is opened on each call and disposed after the bundle has been read.
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Constants.GetFullPathToEmbeddedRfuZipFile());
            return ZipBundleHelper.GetBundleContentFromFileStream(stream).FirmwareUpdatePackageData.FirmwareData;
        }

        private bool IsFirmwareUpdateAvailable(IConnectionDevice soundProcessor)
        {
            // Demo mode or an unknown family gives false before any resource is read.
            if (settingsService.DemoMode || soundProcessor.Family == SoundProcessorFamily.Unknown)
            {
                return false;
            }

            if (soundProcessor.Available)
            {
               Rfu.BundleContent bundleContent;

                try
                {

                    // An empty resource path means there is no bundle to check.
                    if (string.IsNullOrEmpty(Constants.GetFullPathToEmbeddedRfuZipFile())) return false;

                    using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Constants.GetFullPathToEmbeddedRfuZipFile());
                    bundleContent = ZipBundleHelper.GetBundleContentFromFileStream(stream);
                }
                catch (ZipBundleHashNotValidException e)
                {
                    exceptionTrackingService.TrackException(e,
                        new Dictionary<string, string>
                        {
                            {"Failed to do a firmware update check due to invalid hash: ", e.Message ?? ""},
                            {"Where", "ConnectionService.IFirmwareUpdateService: IsFirmwareUpdateAvailable"}
                        }, ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(e), "Exception.txt"));
                    return false;
                }

                // All six checks must pass: distribution enabled, bundle version newer, country
                // approved, current version updatable, bundle identity matching the serial, and
                // hardware compatible.
                return
                    bundleContent.DistributionInformation.Enabled
                    && Rfu.FirmwareUpdateValidator.IsGreaterThan(bundleContent.ManifestInformation.ReleasedFirmwareVersion.ToString(), soundProcessor.FirmwareVersion)
                    && Rfu.FirmwareUpdateValidator.IsAvailableForCountry(settingsService.RecipientCountry, bundleContent.DistributionInformation.ApprovedCountries)
                    && Rfu.FirmwareUpdateValidator.IsAmongUpdateableVersions(soundProcessor.FirmwareVersion, bundleContent.ManifestInformation.UpdateableFirmwareVersions)
                    && Rfu.FirmwareUpdateValidator.IsBundleInformationCompatible(bundleContent.ManifestInformation.CompanyIdentifier,
                        bundleContent.ManifestInformation.ProductType, bundleContent.ManifestInformation.ProductModel, soundProcessor.SerialNumber)
                    && Rfu.FirmwareUpdateValidator.IsHardwareVersionCompatible(bundleContent.ManifestInformation.HardwarePlatform, soundProcessor.HardwareVersion);
            }

            return false;
        }

        /// <summary>
        /// Occurs when the state of the sound processor is changed.
        /// </summary>
        public event EventHandler<SoundProcessorStateChangedEventArgs> SoundProcessorStateChanged;

        /// <summary>
        /// Occurs when the bluetooth state is changed.
        /// </summary>
        public event EventHandler BluetoothStateChanged;

        /// <summary>
        /// Trusted bond required.
        /// </summary>
        public event EventHandler TrustedBondRequired;

        /// <summary>
        /// True if trusted bond is required for the sound processor to be accessible.
        /// </summary>
        public bool TrustedBondIsRequired { get; private set; }

        bool ISupportsDiagnostic.IsBluetoothEnabled()
        {
            // Explicit interface implementation that forwards to the property.
            return IsBluetoothEnabled;
        }

        /// <summary>
        /// The sound processor has data in repository on side
        /// </summary>
        /// <returns><c>true</c>, if sound processor had data in repository on side, <c>false</c> otherwise.</returns>
        /// <param name="side">Side.</param>
        public bool HasSoundProcessorDataInRepositoryOnSide(Side side)
        {
            // Demo mode or Side.Unknown gives false for every side query below.
            if (IsDemoOrSideUnknown(side))
            {
                return false;
            }
            // Data counts as present when a non-empty identifier is stored for the side.
            return !String.IsNullOrEmpty(settingsService.GetSoundProcessorIdentifier(side));
        }

        /// <summary>
        /// Determines whether the sound processor is paired on side
        /// </summary>
        /// <returns><c>true</c> if sound processor paired on side, <c>false</c> otherwise.</returns>
        /// <param name="side">Side.</param>
        public bool IsSoundProcessorPairedOnSide(Side side)
        {
            if (IsDemoOrSideUnknown(side))
            {
                return false;
            }
            // Connected, paired at OS level or recently detected is enough. Otherwise the pairing
            // configuration covering the side, or a paired instrument on that side, decides.
            if (Devices[side].Available || Devices[side].IsPairedOnOsLevel || IsSoundProcessorRecentlyDetectedOnSide(side))
            {
                return true;
            }

            var pairedHearingInstruments = hearingSystem.GetPairedHearingInstruments();

            if (side == Side.Right)
            {
                return ((pairingProvider.Configuration == PairingConfiguration.Right) || (pairingProvider.Configuration == PairingConfiguration.BilateralInSameApp))
                    || pairedHearingInstruments.Any(pairedHearingInstrument => pairedHearingInstrument.Side == Model.HearingInstrumentSide.Right);
            }
            if (side == Side.Left)
            {
                return ((pairingProvider.Configuration == PairingConfiguration.Left) || (pairingProvider.Configuration == PairingConfiguration.BilateralInSameApp))
                    || pairedHearingInstruments.Any(pairedHearingInstrument => pairedHearingInstrument.Side == Model.HearingInstrumentSide.Left);
            }
            return false;
        }

        /// <summary>
        /// Determines whether the sound processor is recently detected on side
        /// </summary>
        /// <returns><c>true</c> if sound processor is recently detected on side; otherwise, <c>false</c>.</returns>
        /// <param name="side">Side.</param>
        public bool IsSoundProcessorRecentlyDetectedOnSide(Side side)
        {
            if (IsDemoOrSideUnknown(side))
            {
                return false;
            }
            // Cached detect information for the side, or an available device, counts as recent.
            return (side == Side.Left ? cachedLeftDetectInformation : cachedRightDetectInformation) != null || Devices[side].Available;
        }

        /// <summary>
        /// Determines whether the sound processor is connected on side
        /// </summary>
        /// <returns><c>true</c> if sound processor is connected on side; otherwise, <c>false</c>.</returns>
        /// <param name="side">Side.</param>
        public bool IsSoundProcessorConnectedOnSide(Side side)
        {
            if (IsDemoOrSideUnknown(side))
            {
                return false;
            }
            return Devices[side].Available;
        }

        /// <summary>
        /// Determines whether the sound processor is on side
        /// </summary>
        /// <returns><c>true</c> if the sound processor is on side and either pared, or in the process of 
        /// being connected, or already connected; otherwise, otherwise, <c>false</c>.</returns>
        /// <param name="side">Side.</param>
        public bool IsSoundProcessorPresentOnSide(Side side)
        {
            // The last clause counts a processor that is still connecting, and it is evaluated
            // even in demo mode.
            return 
			(HasSoundProcessorDataInRepositoryOnSide(side) || IsSoundProcessorPairedOnSide(side) || IsSoundProcessorRecentlyDetectedOnSide(side)
				|| IsSoundProcessorConnectedOnSide(side)) || (Devices[side].HasSoundProcessor && Devices[side].State == SoundProcessorState.Connecting);
        }


        public bool HasInformationAboutPairedState()
        {
            return !hearingModel.RunningOnDroid;
        }

        /// <summary>
        /// Gets the current sound processor state.
        /// </summary>
        /// <returns>The current sound processor state.</returns>
        /// <param name="side">Side.</param>
        public SoundProcessorState GetCurrentSoundProcessorState(Side side)
        {
            // Demo mode, an unknown side or no processor all report Disconnected.
            if (IsDemoOrSideUnknown(side))
            {
                return SoundProcessorState.Disconnected;
            }
            if (!Devices[side].HasSoundProcessor)
            {
                return SoundProcessorState.Disconnected;
            }
            return Devices[side].State;
        }

        public DiagnosticConfiguration GetConfiguration()
        {
            // The target of the last discovery attempt wins; otherwise the hearing system's
            // configuration decides.
            if (diagnosticConfiguration != DiagnosticConfiguration.Unknown)
            {
                return diagnosticConfiguration;
            }

            switch (hearingSystem.GetHearingSystemConfiguration())
            {
                case Model.HearingSystemConfiguration.Bilateral:
                    return DiagnosticConfiguration.Bilateral;

                case Model.HearingSystemConfiguration.Left:
                    return DiagnosticConfiguration.Left;

                case Model.HearingSystemConfiguration.Right:
                    return DiagnosticConfiguration.Right;

                default:
                    return DiagnosticConfiguration.Unknown;
            }
        }

        private void HandleDiagnosticProgressTimerElapse(object sender, EventArgs e)
        {
            // Raised when any side is present but disconnected. For example, a stored right
            // identifier with the right device disconnected raises it.
            bool oneSideIsDisconnected = new Side[] { Side.Right, Side.Left }.Any(side =>
                IsSoundProcessorPresentOnSide(side) && GetCurrentSoundProcessorState(side) == SoundProcessorState.Disconnected);
            if (oneSideIsDisconnected)
            {
                NoSoundProcessorsDetected?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool IsDemoOrSideUnknown(Side side)
        {
            return side == Side.Unknown || settingsService.DemoMode;
        }
        public event EventHandler SoundProcessorsReadyForRemoteConnectionChanged;

        /// <summary>
        /// Both bilateral modes count as bilateral.
        /// </summary>
        public bool ConfigurationIsBilateral => ConnectionMode == ConnectionMode.Bilateral || ConnectionMode == ConnectionMode.BilateralSync;

        /// <summary>
        ///  For now treat this as bilateral is detected over BLE
        /// </summary>
        public bool CanStartConnection()
        {
            return IsAnySoundProcessorConnected();
        }

        public bool IsSoundProcessorConnectedToFittingSoftware(Side side)
        {
            return false;
        }

        public bool IsSoundProcessorConnectedToApp(Side side)
        {
            return Devices[side].Available;
        }

        public bool PlayDetectBeep(string serialNumber)
        {
            // The first available device whose serial matches, left first, plays the
            // pairing-succeeded melody and returns true; otherwise false.
            foreach (var device in new[] { Devices[Side.Left], Devices[Side.Right] })
            {
                if (device.Available)
                {
                    if (device.SerialNumber == serialNumber)
                    {
                        device.PlayMelody(Melody.WirelessPairingSucceeded);
                        return true;
                    }
                }
            }
            return false;
        }

        public T Invoke<T>(BLE.XPlatform.RemoteCommunication.IXBLAction<T> action)
        {
            // The action runs synchronously on the caller's thread.
            return action.Invoke();
        }

        public event EventHandler TrustedBondStateChanged;
        public event EventHandler TrustedBondSetupCompleted;
        public event EventHandler TrustedBondConnectionLost;
        public event EventHandler TrustedBondTimeElapsed;

        public TrustedBondStage CurrentStage => GetCurrentStage();

        public void StartProcedure()
        {
            // DiscoverStateChanged is subscribed here too, so the success path of
            // HandleDiscoverStateChanged stops the timer and raises TrustedBondSetupCompleted.
            connectionManager.TrustedBondPhaseChanged -= HandleTrustedBondPhaseChanged;
            connectionManager.TrustedBondPhaseChanged += HandleTrustedBondPhaseChanged;
            connectionManager.DiscoverStateChanged -= HandleDiscoverStateChanged;
            connectionManager.DiscoverStateChanged += HandleDiscoverStateChanged;
            connectionManager.TrustedConnectionLost -= HandleTrustedConnectionLost;
            connectionManager.TrustedConnectionLost += HandleTrustedConnectionLost;
            RestartTrustedBondPhaseTimer();
        }

        public void StopProcedure()
        {
            // Detaches all three handlers and stops the timer; bond information is kept.
            connectionManager.DiscoverStateChanged -= HandleDiscoverStateChanged;
            connectionManager.TrustedBondPhaseChanged -= HandleTrustedBondPhaseChanged;
            connectionManager.TrustedConnectionLost -= HandleTrustedConnectionLost;
            StopTrustedBondPhaseTimer();
        }

        public void ClearTrustedBondInformation()
        {
            connectionManager.ClearTrustedBondInformation();
        }

        private void HandleTrustedBondPhaseTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // While not trusted-connected, the elapsed timer aborts the procedure and clears bond
            // information. Once trusted-connected, it does nothing.
            if (GetCurrentStage() != TrustedBondStage.TrustedConnected)
            {
                StopProcedure();
                ClearTrustedBondInformation();
                TrustedBondTimeElapsed?.Invoke(this, EventArgs.Empty);
            }
        }

        private void RestartTrustedBondPhaseTimer()
        {
            // Stopping and detaching first leaves one handler; Start then counts the full 60 s
            // from zero.
            StopTrustedBondPhaseTimer();
            trustedBondPhaseTimer.Elapsed += HandleTrustedBondPhaseTimerElapsed;
            trustedBondPhaseTimer.Start();
        }

        private void StopTrustedBondPhaseTimer()
        {
            trustedBondPhaseTimer.Elapsed -= HandleTrustedBondPhaseTimerElapsed;
            trustedBondPhaseTimer.Stop();
        }

        private void HandleTrustedBondPhaseChanged(Model.ConnectionManagerTrustedBondPhase trustedBondPhase)
        {
            // Any phase other than TrustedConnected restarts the 60 s window. For example, phases
            // changing every 50 s never time out.
            if (trustedBondPhase != Model.ConnectionManagerTrustedBondPhase.TrustedConnected)
            {
                RestartTrustedBondPhaseTimer();
            }
            else
            {
                StopTrustedBondPhaseTimer();
            }
            TrustedBondStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void HandleTrustedConnectionLost()
        {
            TrustedBondConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        private TrustedBondStage GetCurrentStage()
        {
            // Phases not listed map to None.
            switch (connectionManager.TrustedBondPhase)
            {
                case Model.ConnectionManagerTrustedBondPhase.Connecting:
                    return TrustedBondStage.Connecting;
                case Model.ConnectionManagerTrustedBondPhase.NotTrustedConnected:
                    return TrustedBondStage.NotTrustedConnected;
                case Model.ConnectionManagerTrustedBondPhase.StartingTrustedBond:
                    return TrustedBondStage.StartingTrustedBond;
                case Model.ConnectionManagerTrustedBondPhase.WaitingForBoot:
                    return TrustedBondStage.WaitingForBoot;
                case Model.ConnectionManagerTrustedBondPhase.BootingDisconnected:
                    return TrustedBondStage.BootingDisconnected;
                case Model.ConnectionManagerTrustedBondPhase.BootingNotTrustedConnected:
                    return TrustedBondStage.BootingNotTrustedConnected;
                case Model.ConnectionManagerTrustedBondPhase.TrustedConnected:
                    return TrustedBondStage.TrustedConnected;
                default:
                    return TrustedBondStage.None;
            }
        }

        private void TrackUnPairAllSoundProcessorsBug(Exception ex, string step)
        {
            // Tracked with the step name so the failing reset step can be identified.
            exceptionTrackingService.TrackException(ex,
                new Dictionary<string, string>
                {
                    {"Failed to un-pair all sound processors in step " + step + ":", ex.Message ?? ""},
                    {"Where", "ConnectionService: UnPairAllSoundProcessors"}
                }, ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(ex), "Exception.txt"));
        }

        private bool NotAllSoundProcessorHasConnectedOrIsConnecting()
        {
            var hearingInstrumentRight = hearingSystem.HIRight;
            var hearingInstrumentLeft = hearingSystem.HILeft;
            // Returns false when neither instrument is supported, and also for an Unknown
            // configuration.
            if (hearingInstrumentLeft.IsHearingInstrumentSupported(featureConfiguration) ||
                hearingInstrumentRight.IsHearingInstrumentSupported(featureConfiguration))
            {
                var hearingConfiguration = hearingSystem.GetHearingSystemConfiguration();
                var connectionStatusLeftSp = Devices[Side.Left];
                var connectionStatusRightSp = Devices[Side.Right];
                // A single-sided configuration needs that device present or connecting. A
                // bilateral one also needs both instruments in Connected or Connecting.
                if (hearingConfiguration == Model.HearingSystemConfiguration.Left &&
                    !ArePresentOrConnecting(connectionStatusLeftSp) ||
                    (hearingConfiguration == Model.HearingSystemConfiguration.Right &&
                     !ArePresentOrConnecting(connectionStatusRightSp)) ||
                    (hearingConfiguration == Model.HearingSystemConfiguration.Bilateral &&
                     (!ArePresentOrConnecting(connectionStatusLeftSp) ||
                      hearingInstrumentLeft.State != Model.HearingInstrumentState.Connected &&
                      hearingInstrumentLeft.State != Model.HearingInstrumentState.Connecting ||
                      !ArePresentOrConnecting(connectionStatusRightSp) ||
                      hearingInstrumentRight.State != Model.HearingInstrumentState.Connected &&
                      hearingInstrumentRight.State != Model.HearingInstrumentState.Connecting)))
                {
                    return true;
                }
            }

            return false;
        }

        internal static bool ArePresentOrConnecting(IConnectionDevice soundProcessor)
        {
            // Available, or holding a processor that is still connecting.
            return soundProcessor.Available || (soundProcessor.HasSoundProcessor &&
                                                soundProcessor.State == SoundProcessorState.Connecting);
        }

        private void SetConnectionStatusToAvailableDevices(ConnectionProgressStatus status)
        {
            var configuration = hearingSystem.GetHearingSystemConfiguration();
            // Single-sided configurations report the configured side whether or not it is
            // available. Bilateral reports only available devices, and Unknown reports nothing.
            if (configuration == Model.HearingSystemConfiguration.Left)
            {
                SetConnectionStatus(status, "", Side.Left);
            }
            else if (configuration == Model.HearingSystemConfiguration.Right)
            {
                SetConnectionStatus(status, "", Side.Right);
            }
            else if (configuration == Model.HearingSystemConfiguration.Bilateral)
            {
                foreach (var side in Devices.Values)
                {
                    if (side.Available)
                    {
                        SetConnectionStatus(status, "", side.Side);
                    }
                }
            }
        }
    }
}
