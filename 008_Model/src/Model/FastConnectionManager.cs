/*
 * Manages discovery, connection, trusted bonding and attachment of hearing instruments over BLE,
 * and drives the live hearing system's left and right instruments from the devices it finds. Two
 * entry paths share one cancellation source and one discovery lock. StartPoll reconnects a known
 * system, either by polling OS-retrieved devices or from the persisted left and right UUIDs.
 * TriggerDiscovery runs first-time discovery from OS pairing or from seeded device IDs. Both end
 * in ConnectToDevice, which connects a device, obtains and caches its platform, and passes it to
 * HandlePlatformState; that method establishes or creates a trusted bond, validates the instrument
 * and, once the platform is Attached, binds it to a side. Discover state, idle status, progress
 * and trusted bond phase are published as events only when their values change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.BLE;
using CyveZo.App.BLE.Extensions;
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using Model.Extensions;
using Model.MobileDevice;
using CyveZo.App.Model.PairingProvider;
using Persistence;
using CyveZo.App.Tracing;
using CyveZo.XPlatform.BleIdentifier;
using BLE;
using HIPlatformInterfaceType = CyveZo.App.HI.HIInterfaceType;
using HI = CyveZo.App.HI;
using ConnectionMethod = Model.MobileDevice.ConnectionMethod;
using CommonLogging = Common.Logging;
using Common;
using Nito.AsyncEx;
using Newtonsoft.Json;
using CommonBLEID = CyveZo.XPlatform.BleIdentifier;
using Helpers = CyveZo.XPlatform.Helpers;
using CyveZo.App.Model.Storage;
using Platform = CyveZo.App.HI.Platform;
using CommonCloud = CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CommonDataFormatAPI;
using Transform = CyveZo.XPlatform.Transform;

namespace Model
{
    /// <summary>
    /// FastConnectionManager is used when platform p6 is available
    /// </summary>
    internal class FastConnectionManager : IConnectionManager
    {
        static readonly CommonLogging.ILogger Logger = CommonLogging.LogProvider.LogManager.GetLogger<FastConnectionManager>();

        /// <summary>
        /// Service UUIDs used to retrieve devices and to connect platforms; the constructor copies
        /// the caller's sequence and falls back to GNService alone when it is empty.
        /// </summary>
        private readonly List<Guid> _serviceUuiDs;

        /// <summary>
        /// Every platform obtained in ConnectToDevice is added here; the trusted bond phase becomes
        /// TrustedConnected only when all of them report Attached, and Reset clears the list
        /// between attempts.
        /// </summary>
        private readonly List<HI.IHIPlatform> _hiPlatformsToBeAttached = new List<HI.IHIPlatform>();

        /// <summary>
        /// One binding per attached device UUID, created in AttachPlatformToSystem; progress, OS
        /// bonding, enabling and the lookup by hearing instrument all iterate this list.
        /// </summary>
        private readonly List<IHIPlatformBinding> _hiPlatformBindings = new List<IHIPlatformBinding>();
        /// <summary>
        /// Candidate devices for the current attempt: persisted UUIDs in StartPoll's direct path,
        /// OS-retrieved devices while polling, or seeded IDs in TriggerDiscovery.
        /// </summary>
        private readonly List<BLE.IBLEDevice> _foundDevices = new List<BLE.IBLEDevice>();
        /// <summary>
        /// A device is added at the start of ConnectToDevice, before its connect completes, so this
        /// holds attempted rather than confirmed connections; CleanUpCurrentConnectionState
        /// disconnects and clears it.
        /// </summary>
        private readonly List<BLE.IBLEDevice> _connectedDevices = new List<BLE.IBLEDevice>();


        private readonly Stack<BLE.IBLEDevice> _devicesToConnect = new Stack<BLE.IBLEDevice>();
        /// <summary>
        /// Platform per device, so ConnectToDevice reuses an existing platform instead of asking
        /// the platform device manager again; Reset detaches the handlers of each entry and
        /// disconnects it.
        /// </summary>
        private readonly Dictionary<BLE.IBLEDevice, HI.IHIPlatform> _cachedPlatforms = new Dictionary<BLE.IBLEDevice, HI.IHIPlatform>();


        public HearingSystemDescriptor HearingSystemDescriptor { get; } = new HearingSystemDescriptor();

        private readonly HearingModel _hearingModel;
        private readonly BLE.IBLEManager _bleManager;
        private readonly IPairingProvider _pairingProvider;
        private readonly IHIPlatformDeviceManager _platformDeviceManager;
        private readonly Persistence.IPersistenceManager _persistenceManager;
        private readonly IConnectionManagerConfiguration _configurationManager;
        private readonly MobileDevice.IMobileDeviceCapabilities _mobileDeviceCapabilities;

        private HearingSystem _hearingSystemLive;
        private DeviceStorage _deviceStorage;


        /// <summary>
        /// Compared with the persisted model version in Initialize; a mismatch rewrites the stored
        /// version and may switch the app to locked-in instrument use.
        /// </summary>
        private const int ModelVersion = 2;


        /// <summary>
        /// Last demo-mode value seen, so HearingModel_HearingSystemChanged acts only when demo mode
        /// actually flips.
        /// </summary>
        private bool _lastDemoState;
        private bool _enabled = true;
        /// <summary>
        /// While true, StartPoll returns at once and BLE off or unauthorized transitions do not
        /// reset state.
        /// </summary>
        private bool _connectionManagerIsSuspended;
        private double _discoverProgress;
        private ConnectionManagerTrustedBondPhase _trustedBondPhase;

        public event DiscoverStateChanged? DiscoverStateChanged;
        public event DiscoverProgressChanged? DiscoverProgressChanged;
        public event TrustedBondPhaseChanged? TrustedBondPhaseChanged;
        public event TrustedBondRequired? TrustedBondRequired;
        public event TrustedConnectionLost? TrustedConnectionLost;
        public event EventHandler<BLE.IBLEDevice>? BleDeviceConnectionTimeoutEvent;
        public event AuthenticationError? AuthenticationError;
        public event BLEDeviceError? BLEDeviceError;

        /// <summary>
        /// Cancellation source of the current poll or discovery attempt. Each new attempt installs
        /// a fresh one before cancelling the old, and CancelDiscoveryAttempt and
        /// HandleTriggerException set it to null, which makes Platform_OnConnectionStateChanged
        /// ignore further platform events.
        /// </summary>
        private CancellationTokenSource? _cancelPollSource;


        /// <summary>
        /// Serialises the bodies of StartPoll and TriggerDiscovery; each waits with its own token,
        /// so a caller still waiting is released with a cancellation exception when a newer attempt
        /// cancels its source.
        /// </summary>
        private readonly Nito.AsyncEx.AsyncLock _discoverLock = new Nito.AsyncEx.AsyncLock();
        /// <summary>
        /// Serialises ForgetSystem, so concurrent forget requests run their reset and clearing
        /// steps one after another.
        /// </summary>
        private readonly Common.AsyncLock _resetLock = new Common.AsyncLock();
        /// <summary>
        /// Serialises BondIfRequired, so two idle transitions cannot bond the same platforms at the
        /// same time.
        /// </summary>
        private readonly Common.AsyncLock _bondLock = new Common.AsyncLock();

        /// <summary>
        /// Number of instruments the current attempt expects; it is both the divisor of discovery
        /// progress and the threshold that ends the polling loops.
        /// </summary>
        private int _devicesToFind;

        /// <summary>
        /// True while TriggerDiscovery runs; ConnectToDevice then uses a ten second connect without
        /// auto-connect instead of an unbounded one.
        /// </summary>
        private bool _inDiscovery;

        /// <summary>
        /// Set at the start of TriggerDiscovery and cleared by BondIfRequired; while set, reaching
        /// Idle with OkCompleteSystem triggers OS-level bonding of unbonded platforms.
        /// </summary>
        private bool _entryFlowBondingRequired;

        private readonly ITracer _tracer;

        public FastConnectionManager(IEnumerable<System.Guid> serviceUUIDs,
                                       IPairingProvider pairingProvider,
                                       IConnectionManagerConfiguration connectionManagerConfiguration,
                                       IPersistenceManager persistenceManager,
                                       IHearingModel hearingModel,
                                       BLE.IBLEManager bleManager,
                                       IHIPlatformDeviceManager hiPlatformDeviceManager,
                                       MobileDevice.IMobileDeviceCapabilities mobileDeviceCapabilities,
                                       ITracer tracer)
        {
            // Every dependency is required; a null one fails construction with
            // ArgumentNullException.
            _pairingProvider = pairingProvider ?? throw new ArgumentNullException(nameof(pairingProvider));

            _configurationManager = connectionManagerConfiguration ?? throw new ArgumentNullException(nameof(connectionManagerConfiguration));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            // The model must be the concrete HearingModel, because the live hearing system and its
            // instruments are later cast to concrete types; any other IHearingModel implementation
            // is rejected by the same check.
            _hearingModel = (hearingModel as HearingModel) ?? throw new ArgumentNullException(nameof(hearingModel));
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _platformDeviceManager = hiPlatformDeviceManager ?? throw new ArgumentNullException(nameof(hiPlatformDeviceManager));
            _mobileDeviceCapabilities = mobileDeviceCapabilities ?? throw new ArgumentNullException(nameof(mobileDeviceCapabilities));
            _tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));

            _serviceUuiDs = serviceUUIDs.ToList();

            // With no service UUIDs supplied, device retrieval and platform connection fall back
            // to GNService alone.
            if (!_serviceUuiDs.Any())
            {
                _serviceUuiDs.Add(BLE.BLEConstants.GNService);
            }
        }

        /// <summary>
        /// Must run before any poll or discovery: it loads device storage and the live hearing
        /// system that nearly every other method dereferences, and subscribes to pairing, hearing
        /// model and BLE state changes.
        /// </summary>
        internal async Task Initialize()
        {
            _deviceStorage = DeviceStorage.GetInstance();
            _hearingSystemLive = _hearingModel.LiveHearingSystem as HearingSystem;

            _pairingProvider.OnPairingChanged += PairingProvider_OnPairingChanged;
            _hearingModel.HearingSystemChanged += HearingModel_HearingSystemChanged;

            //bond state changes to unbonded because we clear the trusted bond information so we need to check for the old modelVersion
            if (_persistenceManager.ModelVersion() != ModelVersion)
            {
                _persistenceManager.ModelVersion(ModelVersion);
                // With no OS-level pairing but instruments already locked in, the locked-in flag
                // is set, so StartPoll takes its UsesLockedInInstrument branch.
                if (_pairingProvider.Configuration == PairingConfiguration.None && _persistenceManager.AnyLockedInInstruments())
                {
                    _persistenceManager.UsesLockedInInstrument(true);
                }
            }

            _bleManager.OnStateChanged += BleManager_OnStateChanged;
            // Baseline for HearingModel_HearingSystemChanged, which reacts only when demo mode
            // differs from this value.
            _lastDemoState = _hearingModel.DemoMode;

            // if user is not paired then we don't want to intialize, this then avoids the unathorized.
            if (_hearingSystemLive.HILeft.State == HearingInstrumentState.Paired || _hearingSystemLive.HIRight.State == HearingInstrumentState.Paired)
            {
                // Only a Paired side starts BLE here; SetDiscoverStates also calls Initialize, so
                // BLE is started later in any case once discover states are set.
                _bleManager.Initialize();
            }
        }

        /// <summary>
        /// Tears down the current attempt: device disconnects, binding detach and platform
        /// disconnects, optionally the descriptor and persisted bimodal side, and optionally
        /// discover state and progress. _connectedDevices is only snapshotted, never cleared here.
        /// </summary>
        public async Task Reset(bool descriptorState, bool discoverState)
        {
            Logger.Trace("Reset {0}, {1}", descriptorState, discoverState);

            // Snapshots are taken and the live collections cleared before any teardown call, so
            // the loops below run over copies that clearing cannot disturb.
            var connectedDevices = _connectedDevices.ToArray();
            var platformBindings = _hiPlatformBindings.ToArray();
            var cachedPlatforms = _cachedPlatforms.ToArray();

            TrustedBondPhase = ConnectionManagerTrustedBondPhase.None;
            _hiPlatformsToBeAttached.Clear();
            _hiPlatformBindings.Clear();
            _cachedPlatforms.Clear();

            List<Task> tasks = new List<Task>();
            foreach (var connectedDevice in connectedDevices)
            {
                try
                {
                    // Disconnect tasks are only collected here and awaited at the end, so binding
                    // and platform teardown does not wait for each device; a synchronous exception
                    // from Disconnect is logged and the device skipped.
                    tasks.Add(connectedDevice.Disconnect());
                }
                catch (Exception e)
                {
                    Logger.Debug("Caught exception while adding tasks {0}", e);
                }
            }

            foreach (var binding in platformBindings)
            {
                try
                {
                    // descriptorState is passed through to the binding's detach; the progress
                    // handler is removed even when detach throws, because the unsubscribe sits
                    // outside the try.
                    binding.DetachHearingInstrumentFromHIPlatform(descriptorState);
                }
                catch (Exception e)
                {
                    Logger.Debug("Caught exception while DetachHearingInstrumentFromHIPlatform {0}", e);
                }
                binding.HearingInstrument.ConnectionProgressChanged -= HearingInstrument_ConnectionProgressChanged;
            }

            foreach (var kv in cachedPlatforms)
            {
                try
                {
                    // Handlers are removed before the platform manager disconnects the platform,
                    // so state changes raised during the disconnect no longer reach
                    // HandlePlatformState or the lost-bond check.
                    kv.Value.OnConnectionStateChanged -= Platform_OnConnectionStateChanged;

                    kv.Value.OnLostTrustedConnection -= Platform_OnLostTrustedConnection;

                    kv.Value.Device.OnDeviceBondStateChanged -= Device_OnDeviceBondStateChanged;

                    _platformDeviceManager.Disconnect(kv.Value);
                }
                catch (Exception e)
                {
                    Logger.Debug("Caught exception while DetachHearingInstrumentFromHIPlatform {0}", e);
                }
            }

            // A descriptor reset forgets configuration, bond method, bond requirement and the
            // persisted bimodal side, then flushes user settings so the cleared values are stored.
            if (descriptorState)
            {
                HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.None;
                HearingSystemDescriptor.TrustedBondMethod = HI.HIPlatformTrustedBondMethod.Unknown;
                HearingSystemDescriptor.TrustedBondRequired = false;
                _persistenceManager.BimodalLockedIn(BimodalSide.None);

                _persistenceManager.FlushUserSettings();
            }

            if (discoverState)
            {
                // Discover state returns to Undecided with NotIdle and progress to zero; progress
                // goes through the property, so a value already within 0.01 of zero raises no
                // event.
                await SetDiscoverStates(ConnectionManagerDiscoverState.Undecided, ConnectionManagerDiscoverIdleStatus.NotIdle);
                DiscoverProgress = 0;
            }

            // All disconnects collected above are awaited last; a failing disconnect surfaces here
            // as the exception of Reset.
            await Task.WhenAll(tasks);

            Logger.Trace("Reset Done");
        }

        /// <summary>
        /// Reacts only to demo-mode flips: entering demo mode cancels the attempt and disconnects
        /// devices, leaving it starts a new poll.
        /// </summary>
        private void HearingModel_HearingSystemChanged(object sender, HearingSystemChangedEventArgs e)
        {
            if (_lastDemoState == _hearingModel.DemoMode)
            {
                return;
            }

            _lastDemoState = _hearingModel.DemoMode;

            if (_hearingModel.DemoMode)
            {
                EndPoll();
                return;
            }

            StartPoll();
        }

        /// <summary>
        /// After the entry flow is complete any OS pairing change forces the whole system to be
        /// forgotten; during the entry flow pairing changes are ignored here.
        /// </summary>
        private void PairingProvider_OnPairingChanged(object sender, EventArgs e)
        {
            if (_persistenceManager.EntryFlowCompleted())
            {
                ForgetSystem(force: true);
            }
        }

        /// <summary>
        /// Only BLE turning off or becoming unauthorized matters, and not while suspended; discover
        /// state and progress are reset without touching the descriptor, then the attempt is
        /// cancelled and devices disconnected.
        /// </summary>
        private async void BleManager_OnStateChanged(BLE.BLEState state)
        {
            if (state.IsOffOrUnauthorized() && !_connectionManagerIsSuspended)
            {
                await Reset(false, true);
                await EndPoll();
            }
        }

        /// <summary>
        /// Rebuilds _foundDevices from the persisted left and right UUIDs and returns whether at
        /// least one exists; _devicesToFind comes from the persisted locked-in count, not from the
        /// list built here.
        /// </summary>
        private bool FillFoundDevicesList()
        {
            _foundDevices.Clear();
            _devicesToFind = _persistenceManager.LockedInInstruments();

            AddBLEDeviceToFoundDevicesList(_hearingSystemLive.HILeft);
            AddBLEDeviceToFoundDevicesList(_hearingSystemLive.HIRight);

            return _foundDevices.Count > 0;
        }

        /// <summary>
        /// A persisted UUID for the instrument's side creates a BLE device, seeds a small progress
        /// and mirrors the device state onto the instrument; a side without a persisted UUID is
        /// marked NotUsed. The instrument must be the concrete HearingInstrument.
        /// </summary>
        private void AddBLEDeviceToFoundDevicesList(IHearingInstrument instrument)
        {
            HearingInstrument? implementation = instrument as HearingInstrument;

            string? devUUID = instrument.Side == HearingInstrumentSide.Left ? _persistenceManager.LockInLeftInstrument() : _persistenceManager.LockInRightInstrument();

            if (!string.IsNullOrEmpty(devUUID))
            {
                // Guid.Parse throws FormatException for a persisted string that is not a GUID,
                // which ends StartPoll through its outer catch.
                IBLEDevice device = _bleManager.CreateDevice(Guid.Parse(devUUID));
                _foundDevices.Add(device);

                // A progress of 0.01 marks the instrument as started before any platform reports
                // progress of its own.
                implementation.ConnectingProgress = 0.01;
                implementation.State = device.State.HIState();
            }
            else
            {
                implementation.State = HearingInstrumentState.NotUsed;
            }
        }

        /// <summary>
        /// Suspension only sets the flag; it neither cancels the current attempt nor disconnects,
        /// it only blocks new polls and BLE-off resets.
        /// </summary>
        public void SuspendConnectionManager()
        {
            Logger.Trace("ConnectionManager Suspended");
            _connectionManagerIsSuspended = true;
        }

        /// <summary>
        /// Clears the suspension and by default starts a poll; callers passing false must start one
        /// themselves.
        /// </summary>
        public void ResumeConnectionManager(bool startPoll = true)
        {
            Logger.Trace("ConnectionManager Resume");
            _connectionManagerIsSuspended = false;

            if (startPoll)
            {
                StartPoll();
            }
        }

        /// <summary>
        /// Reconnects a known system. After the guards the newest call cancels any previous attempt
        /// and takes the discover lock; locked-in systems are polled through the OS device list,
        /// otherwise persisted UUIDs are connected directly. Every exception, including
        /// cancellation while waiting for the lock, ends in the outer catch and is only traced.
        /// </summary>
        public async void StartPoll()
        {
            Logger.Trace(">>>>> StartPoll");
            try
            {
                // Nothing to do while suspended, in demo mode, with no instrument locked in, or
                // with BLE off or unauthorized.
                if (_connectionManagerIsSuspended || _hearingModel.DemoMode || !_persistenceManager.AnyLockedInInstruments() || _bleManager.State.IsOffOrUnauthorized())
                {
                    return;
                }

                // Skips a new poll when devices are already tracked and neither side is in the
                // Paired state.
                if (_connectedDevices.Count > 0 && _hearingSystemLive.HILeft.State != HearingInstrumentState.Paired && _hearingSystemLive.HIRight.State != HearingInstrumentState.Paired)
                {
                    return;
                }

                // The new source replaces the field before the old one is cancelled; an earlier
                // caller still waiting for the discover lock with the old token then fails with a
                // cancellation exception and leaves through the outer catch.
                var oldSource = _cancelPollSource;
                _cancelPollSource = new CancellationTokenSource();
                oldSource?.Cancel();

                using (await _discoverLock.LockAsync(_cancelPollSource.Token))
                {
                    // Locked-in path: instrument states are aligned with the pairing configuration
                    // first, then the OS device list is polled until enough instruments connect.
                    if (_persistenceManager.UsesLockedInInstrument())
                    {
                        AdjustSystemBasedOnPairingProvider();
                        try
                        {
                            await PollForConnectedInstruments(_cancelPollSource.Token);
                        }
                        catch (DiscoverNewHearingSystemException)
                        {
                            // If we are not in the pairing flow, forget the system if a new hp is found
                            // otherwise we need to launch system configuration UI
                            if (_persistenceManager.EntryFlowCompleted())
                            {
                                ForgetSystem();
                            }
                            else
                            {
                                _hearingModel.LiveHearingSystem.ForgetHearingSystemConfiguration();
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(e, "Caught unexpected exception");
                        }

                        // The locked-in path returns without setting discover states itself;
                        // HandlePlatformState sets them as platforms reach Attached.
                        return;
                    }

                    // No persisted UUID on either side: the result is reported as Undecided with a
                    // complete system and nothing is connected.
                    if (!FillFoundDevicesList())
                    {
                        await SetDiscoverStates(ConnectionManagerDiscoverState.Undecided, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
                        return;
                    }

                    // Select is deferred, so no ConnectToDevice call starts until Task.WhenAll
                    // enumerates it; the bond check below therefore runs on every found device
                    // before any connection begins.
                    var platforms = _foundDevices.Select((i) => ConnectToDevice(i, _cancelPollSource.Token, true));

                    try
                    {
                        // Each device's current bond state is compared with the persisted one; a
                        // change from Bonded to Unbonded forgets the system with force.
                        _foundDevices.ForEach(ForgetSystemIfBondingIsLost);
                        await Task.WhenAll(platforms);
                    }
                    catch (Exception e)
                    {
                        // A failure of any connection is logged and the state below is still set,
                        // so one failing side does not stop the completion report.
                        Logger.Debug("Caught exception while connecting {0}", e);
                    }

                    await SetDiscoverStates(ConnectionManagerDiscoverState.Undecided, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Caught all in StartPoll");
            }
            finally
            {
                Logger.Trace("<<<<< StartPoll");
            }
        }

        /// <summary>
        /// Cancels the current attempt and disconnects every tracked device; a synchronous
        /// exception is swallowed into a completed task, while failures of the disconnect tasks
        /// surface to whoever awaits the result.
        /// </summary>
        private Task EndPoll()
        {
            try
            {
                CancelDiscoveryAttempt();

                return CleanUpCurrentConnectionState();
            }
            catch
            {
                return Task.FromResult<object>(null);
            }
        }

        /// <summary>
        /// Expected device count from the OS pairing configuration, reduced by one when a bimodal
        /// side is persisted. Example: a configuration counting 2 devices with a bimodal side
        /// stored gives 1; a count of 0 stays 0 without reading the bimodal side.
        /// </summary>
        private void CalculateDevicesToFind()
        {
            _devicesToFind = _pairingProvider.Configuration.DeviceCount();
            if (_devicesToFind == 0)
            {
                return;
            }
            if (_persistenceManager.BimodalLockedIn() != BimodalSide.None)
            {
                _devicesToFind--;
            }
        }

        /// <summary>
        /// Polls the OS for devices with the configured service UUIDs until enough are seen or the
        /// token is cancelled. Outside the pairing flow new devices are connected as they appear
        /// and the loop ends when tracked connections reach _devicesToFind; inside the pairing flow
        /// devices are only collected and connected after the loop. With no OS pairing
        /// configuration nothing happens.
        /// </summary>
        private async Task PollForConnectedInstruments(CancellationToken cancellation)
        {
            Logger.Trace("PollForConnectedInstruments");
            if (_pairingProvider.Configuration != PairingConfiguration.None)
            {
                // Every poll starts from empty lists, so the counts below reflect only devices
                // seen during this poll.
                _devicesToConnect.Clear();

                _foundDevices.Clear();
                _connectedDevices.Clear();

                bool isInPairingFlow = !_persistenceManager.EntryFlowCompleted();

                CalculateDevicesToFind();

                Logger.Trace("Devices to find {0}", _devicesToFind);

                // The delay grows 10, 50, 250 ms and then stays at 500 ms; the value 10 also marks
                // the first iteration for the bond check below.
                int DelayBeforeNextPoll = 10;

                while (!cancellation.IsCancellationRequested)
                {
                    var tempScans = await _bleManager.RetrieveDevices(_serviceUuiDs);

                    // A cancellation during retrieval ends the poll without connecting anything
                    // just retrieved.
                    if (cancellation.IsCancellationRequested)
                    {
                        return;
                    }

                    // Ingore zero length bond data while polling
                    if (DelayBeforeNextPoll == 10)
                    {
                        // On the first scan only, any retrieved device without stored trusted bond
                        // information counts as a new hearing system; StartPoll catches the
                        // exception and forgets the system or its configuration.
                        if (tempScans.Any((d) => !GetTrustedBondInformation(d.UUID).HasValue))
                        {
                            throw new DiscoverNewHearingSystemException();
                        }
                    }

                    // Don't mess with found device, that's a special case for pairing flow.
                    var newScans = tempScans.Where((device) => !_foundDevices.Contains(device)).ToList();

                    // Add them to found list
                    _foundDevices.AddRange(newScans);

                    // Outside the pairing flow each new device is connected with runHandler true,
                    // so bonding and attachment follow from HandlePlatformState; in the pairing
                    // flow connection is deferred until polling ends.
                    if (!isInPairingFlow)
                    {
                        // Connect to them and let HandlePlatformStateChanged take action.
                        await Task.WhenAll(newScans.Select((d) => ConnectToDevice(d, cancellation, true)));
                    }

                    // Example: with _devicesToFind 2 outside the pairing flow, a scan returning
                    // one device connects it and polls again; a later scan adding the second
                    // brings _connectedDevices to 2 and ends the loop. In the pairing flow only
                    // the found count is compared.
                    if ((isInPairingFlow && _foundDevices.Count >= _devicesToFind) || // Pairing flow discovy.
                        (_connectedDevices.Count >= _devicesToFind)) // Standard pull/poll
                    {
                        // We found enough devices.
                        break;
                    }

                    Logger.Trace("Still polling for {0} devices", (_devicesToFind - _connectedDevices.Count));

                    // Task.Delay throws when the token is cancelled, so a cancellation here ends
                    // the poll with an exception rather than through the loop condition.
                    await Task.Delay(DelayBeforeNextPoll, cancellation);

                    DelayBeforeNextPoll = Math.Min(500, DelayBeforeNextPoll * 5);
                }

                Logger.Trace("Poll completed");

                // In the pairing flow the collected devices are connected one at a time and their
                // platform states then handled together.
                if (isInPairingFlow)
                {
                    await ConnectPlatformsAndHandlePlatformState(cancellation);
                }
            }
        }

        /// <summary>
        /// Connects each found device sequentially without running the state handler, then handles
        /// every platform's current state in parallel with the OS-pairing check enabled, so
        /// validation, bonding and attachment start only after every side has a platform.
        /// </summary>
        private async Task ConnectPlatformsAndHandlePlatformState(CancellationToken cancellationToken)
        {
            var platforms = new List<HI.IHIPlatform>();

            foreach (var device in _foundDevices)
            {
                platforms.Add(await ConnectToDevice(device, cancellationToken, false));
            }

            // Wait for all the handling of the states to complete
            await Task.WhenAll(platforms.Select((platform) => HandlePlatformState(platform, platform.State, true, cancellationToken)));

        }

        /// <summary>
        /// Sums each bound instrument's connecting progress divided by the expected count. Example:
        /// _devicesToFind 2 with progresses 0.5 and 1.0 gives 0.25 + 0.5 = 0.75. A zero count
        /// yields infinity or NaN, which the DiscoverProgress setter does not store.
        /// </summary>
        private double GetDiscoveryProgress()
        {
            return _hiPlatformBindings.Where(hi => hi.HearingInstrument != null).Sum(hi => hi.HearingInstrument.ConnectingProgress / _devicesToFind);
        }

        /// <summary>
        /// Recomputes overall progress on every instrument progress change. When all instruments
        /// are complete but some platforms are still unbonded at OS level, 0.05 per unbonded
        /// platform is held back for bonding. Example: 1.0 with two unbonded platforms publishes
        /// 0.9; BondIfRequired then adds 0.05 per bond and SetDiscoverStates another 0.05, which
        /// the setter clamps to 1.0.
        /// </summary>
        private void HearingInstrument_ConnectionProgressChanged(IHearingInstrument instrument)
        {
            var progress = GetDiscoveryProgress();

            int cnt = _hiPlatformBindings.Count(p => p.HIPlatform.Device.BondedState == BLE.BLEBondState.Unbonded);

            if (progress >= 1.0 && cnt > 0)
            {
                DiscoverProgress = progress - (cnt * 0.05);
                SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
            }
            else
            {
                DiscoverProgress = progress;
                // Tests the stored property rather than the computed value, so a step the setter
                // dropped for being under 0.01 does not count as reaching 1.0.
                if (DiscoverProgress >= 1.0)
                {
                    SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.OkCompleteSystem);
                }
            }
        }

        /// <summary>
        /// Binds an Attached platform to the live left or right instrument chosen by the side the
        /// platform reports, persists its device UUID as locked in for that side and watches its
        /// bond state. An existing binding with the same device UUID is reattached; otherwise a new
        /// binding is registered and the descriptor marked complete and supported before attaching.
        /// </summary>
        private async Task AttachPlatformToSystem(HI.IHIPlatform platform)
        {
            _tracer.CreateAndStart(nameof(AttachPlatformToSystem));
            _tracer.Log(nameof(AttachPlatformToSystem), nameof(FastConnectionManager) + '.' + nameof(AttachPlatformToSystem));

            Logger.Trace("FastConnectionManager " + nameof(AttachPlatformToSystem));

            // The side is read from the instrument itself, so the left or right lock-in follows
            // what the instrument reports rather than the order devices were found.
            var HiSide = await platform.Get<GNLeftRight>();
            await HiSide.Read();

            if (HiSide.IsLeftSide)
            {
                _persistenceManager.LockInLeftInstrument(platform.Device.UUID.ToString());
            }
            else
            {
                _persistenceManager.LockInRightInstrument(platform.Device.UUID.ToString());
            }

            platform.Device.OnDeviceBondStateChanged += Device_OnDeviceBondStateChanged;

            Logger.Trace("{0} attaching to system", platform.Device.UUID);

            var hearingInstrument = (HiSide.IsLeftSide ? _hearingModel.LiveHearingSystem.HILeft : _hearingModel.LiveHearingSystem.HIRight) as HearingInstrument;

            // Bindings are matched by device UUID; SingleOrDefault throws if more than one binding
            // carries that UUID.
            HIPlatformFastBinding? binding = _hiPlatformBindings.SingleOrDefault((e) => e.HIPlatform.Device.UUID == platform.Device.UUID) as HIPlatformFastBinding;

            if (binding == null)
            {
                var newbinding = new HIPlatformFastBinding();

                // Init the current value for hearingInstrument
                DiscoverProgress = GetDiscoveryProgress();

                // After initing the discovery progress as before attaching we don't want the instruments to change connect state.
                hearingInstrument!.ConnectionProgressChanged += HearingInstrument_ConnectionProgressChanged;

                try
                {
                    Logger.Trace("Attaching {0}", platform.Device.UUID);
                    // The binding is registered before the attach is awaited, so progress
                    // calculations already include it while attachment reports progress.
                    _hiPlatformBindings.Add(newbinding);
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;
                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Supported;

                    await newbinding.AttachHearingInstrumentToHIPlatform(hearingInstrument, platform, true, GetTrustedBondInformation(platform.Device.UUID));
                }
                catch (DiscoveryAbortedProductInformationException e)
                {
                    // Unsupported product information marks the system NotSupported and terminates
                    // discovery; TerminateDiscovery always throws, so the steps after this catch
                    // do not run in that case.
                    Logger.Warn(e, "{0} " + nameof(DiscoveryAbortedProductInformationException), platform.Device.UUID);
                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.NotSupported;
                    TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
                }
            }
            else
            {
                DiscoverProgress = GetDiscoveryProgress();

                await binding.AttachHearingInstrumentToHIPlatform(hearingInstrument, platform, true, GetTrustedBondInformation(platform.Device.UUID));
            }

            Logger.Trace("{0} Binding is attached", platform.Device.UUID);

            // Platforms below Platform6 get a stored trusted bond entry without bond bytes, so
            // GetTrustedBondInformation has a value for this device afterwards, which is what the
            // first poll scan and EstablishTrustedBond test.
            if (platform.InterfaceType < HIPlatformInterfaceType.Platform6)
            {
                _deviceStorage.SaveTrustedBondInformation(platform.Device, new TrustedBondInformation(0, Array.Empty<byte>()));
            }

            _tracer.Finish(nameof(AttachPlatformToSystem));
        }

        /// <summary>
        /// Bond state events from attached devices go through the same lost-bond check that
        /// StartPoll runs before connecting.
        /// </summary>
        private void Device_OnDeviceBondStateChanged(BLE.IBLEDevice device)
        {
            ForgetSystemIfBondingIsLost(device);
        }

        /// <summary>
        /// Compares the persisted bond state for the device with its current one. Only Bonded and
        /// Unbonded are persisted, so other states leave the stored value unchanged and are
        /// compared again next time. A move from persisted Bonded to Unbonded forgets the whole
        /// system with force; the reverse is only stored.
        /// </summary>
        private void ForgetSystemIfBondingIsLost(IBLEDevice device)
        {
            var configuredState = _persistenceManager.GetDeviceBondState(device);
            var newState = device.BondedState;

            if (configuredState == newState)
            {
                return;
            }

            if (newState == BLEBondState.Bonded || newState == BLEBondState.Unbonded)
            {
                _persistenceManager.SetDeviceBondState(newState, device.UUID);
            }

            if (configuredState == BLEBondState.Bonded && newState == BLEBondState.Unbonded)
            {
                ForgetSystem(true);
            }
        }

        /// <summary>
        /// Clears everything known about the system under the reset lock: connections, bindings and
        /// descriptor, locked-in UUIDs, trusted bond storage, the entry-flow flag, the live
        /// configuration and the mfi2.negotiated user setting. Without force it runs only after the
        /// entry flow is complete. Being async void, callers continue before it finishes.
        /// </summary>
        public async void ForgetSystem(bool force = false)
        {
            Logger.Trace("Stop device bond state changed");
            using (await _resetLock.LockAsync())
            {
                if (force || _persistenceManager.EntryFlowCompleted())
                {
                    await Reset(descriptorState: true, discoverState: true);
                    _persistenceManager.ClearLockInInstruments();
                    _deviceStorage.ClearTrustedBondInformation();
                    _persistenceManager.EntryFlowCompleted(false);
                    _hearingModel.LiveHearingSystem.ForgetHearingSystemConfiguration();
                    _persistenceManager.DeleteUserSetting("mfi2.negotiated");
                }
            }
        }

        /// <summary>
        /// Older platforms expose the product ID as a string property whose bytes become the
        /// product information name.
        /// </summary>
        private static async Task<ProductInformation> GetProductInformationFromP4P5(IHIPlatform platform)
        {
            var deviceName = await platform.Get<GNDevInfoProductID>();
            await deviceName.Read();
            return new ProductInformation(StringProperty.GetStringFromBytes(deviceName.Data));
        }

        /// <summary>
        /// Reads brand and device ID in one platform read; byte 0 of the brand property is the
        /// brand and byte 1 the device configuration, so the property needs at least two bytes.
        /// Bytes that are not defined enum values fall back to Brand.NotSet and
        /// DeviceConfiguration.NoNFC before the identifier is turned into a device name.
        /// </summary>
        private static async Task<ProductInformation> GetProductInformationFromP6AndD(IHIPlatform platform)
        {
            var brandIdProperty = await platform.Get<GNDevInfoBrandID>();
            var deviceId = await platform.Get<GNDevInfoDeviceID>();

            await platform.Read(new IHIProperty[] { brandIdProperty, deviceId });

            var brandByte = brandIdProperty.Data[0];
            var deviceConfigByte = brandIdProperty.Data[1];

            // Type check if enum definition is set
            Brand brand = Brand.NotSet;

            if (Enum.IsDefined(typeof(Brand), brandByte))
            {
                brand = (Brand)Enum.ToObject(typeof(Brand), brandByte);
            }

            // Type check if enum definition is set
            DeviceConfiguration configuration = DeviceConfiguration.NoNFC;

            if (Enum.IsDefined(typeof(DeviceConfiguration), deviceConfigByte))
            {
                configuration = (DeviceConfiguration)Enum.ToObject(typeof(DeviceConfiguration), deviceConfigByte);
            }

            var bleID = new CommonBLEID.BleIdentifier((int)deviceId.GetDevInfoDeviceID(), brand);
            bleID.CalibrationPowerlevel = configuration;

            return new ProductInformation(bleID.ToDeviceNameWithBrandAndVersionInfo());
        }

        /// <summary>
        /// Platform6 and newer interfaces use the brand and device ID path, older ones the product
        /// ID string.
        /// </summary>
        private static Task<ProductInformation> GetProductInformation(IHIPlatform platform)
        {
            if (platform.InterfaceType >= HIPlatformInterfaceType.Platform6)
            {
                return GetProductInformationFromP6AndD(platform);
            }

            return GetProductInformationFromP4P5(platform);
        }

        /// <summary>
        /// Decides the supported status of a platform outside the supported list: NotSupported when
        /// native-brand instruments are not supported at all, OnlySupportedByOtherApp when no brand
        /// is configured or the instrument's brand differs, Supported on a brand match. A BLE
        /// failure keeps the previous status. In every case discovery is then terminated with
        /// FailedUnsupportedHIs, which throws.
        /// </summary>
        private async Task CheckBrand(IHIPlatform platform)
        {
            try
            {
                HearingSystemDescriptor.HearingSystemSupportedStatus = HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.IsNativeBrandHIsSupported ?
                    (HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.ProductInformationBrand != ProductInformationBrand.None) ?
                    (await GetProductInformation(platform)).Brand == HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.ProductInformationBrand ? HearingSystemSupportedStatus.Supported : HearingSystemSupportedStatus.OnlySupportedByOtherApp :
                    HearingSystemSupportedStatus.OnlySupportedByOtherApp :
                    HearingSystemSupportedStatus.NotSupported;
            }
            catch (BLE.BLEDeviceException e)
            {
                Logger.Warn(e, "Failed getting product information");
            }

            TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
        }

        /// <summary>
        /// Compares the platform's interface type name with the configured platform names. Only an
        /// unlisted platform newer than Platform6, or one already Attached, goes to CheckBrand; an
        /// unlisted older platform that is not yet Attached passes here and is checked again when
        /// HandlePlatformState sees it Attached.
        /// </summary>
        private async Task CheckIfInstrumentPlatformAreSupported(IHIPlatform platform)
        {
            List<ProductInformationPlatform> productInformationPlatform = HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.ProductInformationPlatform;
            string currentDetectedPlatform = platform.InterfaceType.ToString();

            if (productInformationPlatform.All(e => e.ToString() != currentDetectedPlatform))
            {
                if (platform.InterfaceType > HIPlatformInterfaceType.Platform6 || platform.State == HIPlatformConnectionState.Attached)
                {
                    await CheckBrand(platform);
                }
            }
        }

        /// <summary>
        /// Ends discovery in a way callers treat as normal: resets descriptor state but not
        /// discover state, sets the given discover state, reopens the entry flow, clears locked-in
        /// UUIDs and trusted bond storage, marks every live instrument NotUsed and throws
        /// TerminateDiscoveryException, which TriggerDiscovery catches without reporting an error.
        /// </summary>
        private void TerminateDiscovery(ConnectionManagerDiscoverState state, ConnectionManagerDiscoverIdleStatus idle)
        {
            Reset(descriptorState: true, discoverState: false);
            SetDiscoverStates(state, idle);
            _persistenceManager.EntryFlowCompleted(false);
            _persistenceManager.ClearLockInInstruments();
            _deviceStorage.ClearTrustedBondInformation();

            foreach (var instrument in _hearingSystemLive.HearingInstruments)
            {
                (instrument as HearingInstrument)!.State = HearingInstrumentState.NotUsed;
            }

            throw new TerminateDiscoveryException("No instruments paired");
        }

        /// <summary>
        /// Applies only when discovery uses OS-paired devices and there is no OS pairing
        /// configuration: a device exposing LeaService then ends discovery with both sides reported
        /// missing and FailedNoPairedHIs, by exception.
        /// </summary>
        private async Task CheckIfShouldBePairedInOS(BLE.IBLEDevice device)
        {
            if (_configurationManager.UsePairedDevicesForDiscovery && _pairingProvider.Configuration == PairingConfiguration.None)
            {
                var serviceIDs = new List<Guid>() { BLEConstants.LeaService };

                var services = await device.DiscoverServices(serviceIDs);

                if (services.Count != 0)
                {
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
                    TerminateDiscovery(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedNoPairedHIs);

                    return;
                }
            }
        }

        /// <summary>
        /// Connects a BLE device, waits until it reports Connected, then takes a platform from the
        /// cache or from the platform device manager, registering the platform's handlers once and
        /// caching it. With runHandler the platform's current state is processed at once; without
        /// it the caller handles state later. Returns null when cancelled before a platform exists.
        /// </summary>
        private async Task<HI.IHIPlatform> ConnectToDevice(BLE.IBLEDevice device, CancellationToken cancellation, bool runHandler)
        {
            _tracer.CreateAndStart(nameof(ConnectToDevice));
            _tracer.Log(nameof(ConnectToDevice), nameof(FastConnectionManager) + '.' + nameof(ConnectToDevice));
            Logger.Trace("FastConnectionManager " + nameof(ConnectToDevice));
            // Added before connecting, so polling counts, Reset and CleanUpCurrentConnectionState
            // see the device even when the connect fails or is cancelled.
            _connectedDevices.Add(device);

            // During TriggerDiscovery the connect is bounded to ten seconds without auto-connect,
            // and a timeout raises BleDeviceConnectionTimeoutEvent; the wait loop below still
            // keeps waiting for the device afterwards.
            if (_inDiscovery)
            {
                if (await device.Connect(timeout: 10000, autoConnect: false, cancellation) != BLE.BLEDeviceState.Connected)
                {
                    OnBleDeviceConnectionTimeout(device);
                }
            }
            else
            {
                // Outside discovery the connect has no timeout (-1), and auto-connect is used only
                // when the mobile device requires the Auto connection method.
                await device.Connect(-1, _mobileDeviceCapabilities.RequiredConnectionMethod == ConnectionMethod.Auto, cancellation);
            }
            Logger.Trace("{0} Connecting", device.UUID);

            // Wait till Device is connected.
            while (!cancellation.IsCancellationRequested && device.State != BLE.BLEDeviceState.Connected)
            {
                Logger.Trace("{0} waiting for connect", device.UUID);
                // The state is checked every two seconds; cancellation makes Task.Delay throw, so
                // a cancelled wait leaves ConnectToDevice with an exception rather than through
                // the loop condition.
                await Task.Delay(2000, cancellation);
            }

            Logger.Trace("{0} Connected", device.UUID);

            // A platform cached by an earlier attempt is reused, which skips the platform connect
            // and a second handler registration.
            _cachedPlatforms.TryGetValue(device, out HI.IHIPlatform cachedPlatform);

            while (!cancellation.IsCancellationRequested && cachedPlatform == null)
            {
                // An optional pause after the BLE connect, set by a BLE constant, before the
                // platform connect starts.
                if (BLE.BLEConstants.PostConnectDelayInMs > 0)
                {
                    Logger.Trace("{0} Delaying MTU request", device.UUID);
                    await Task.Delay(BLEConstants.PostConnectDelayInMs, cancellation);
                }

                if (cancellation.IsCancellationRequested)
                {
                    break;
                }

                // The platform connect itself is not cancellable; cancellation is checked after it
                // returns, and a platform obtained after cancellation is neither cached nor
                // registered.
                cachedPlatform = await _platformDeviceManager.Connect(device, _serviceUuiDs, CancellationToken.None);
                Logger.Trace("{0} Got platform {1} CancellationToken {2} RunHandler {3}", device.UUID, cachedPlatform != null, cancellation.IsCancellationRequested, runHandler);
                if (cachedPlatform != null && !cancellation.IsCancellationRequested)
                {
                    Logger.Trace("{0} Got platform {1}", device.UUID, cachedPlatform.InterfaceType);

                    _hiPlatformsToBeAttached.Add(cachedPlatform);
                    cachedPlatform.OnConnectionStateChanged += Platform_OnConnectionStateChanged;
                    cachedPlatform.OnLostTrustedConnection += Platform_OnLostTrustedConnection;

                    _cachedPlatforms.Add(device, cachedPlatform);
                }
                else if (!cancellation.IsCancellationRequested)
                {
                    // No platform and no cancellation means the device could not provide one; this
                    // exception leaves the retry loop and reaches the caller.
                    throw new BLEDeviceDisconnectedException(device);
                }
            }

            // A null platform reaches this point only through cancellation, which also skips the
            // handler.
            if (!cancellation.IsCancellationRequested && runHandler && cachedPlatform != null)
            {
                await HandlePlatformState(cachedPlatform, cachedPlatform.State, false, cancellation);
            }

            _tracer.Finish(nameof(ConnectToDevice));

            return cachedPlatform;
        }

        /// <summary>
        /// Losing the trusted connection cancels the current attempt and disconnects devices before
        /// listeners are told.
        /// </summary>
        private async void Platform_OnLostTrustedConnection(IHIPlatform platform)
        {
            await EndPoll();
            TrustedConnectionLost?.Invoke();
        }

        /// <summary>
        /// Platform events are ignored when no attempt is active; otherwise they run
        /// HandlePlatformState with the current attempt's token and without the OS-pairing check.
        /// </summary>
        private void Platform_OnConnectionStateChanged(IHIPlatform platform, HIPlatformConnectionState state)
        {
            if (_cancelPollSource == null)
            {
                return;
            }

            try
            {
                HandlePlatformState(platform, state, false, _cancelPollSource.Token);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "{0} Unhandled exception in connection state changed: {1}", platform.Device.UUID, state);
            }
        }

        /// <summary>
        /// There can be more than one establish trusted bond operation is in flight<br/>
        /// for example if the hearing aid has been factory reset<br/>
        /// <list type="bullet">
        /// <item>
        /// <description>In this case we try establish trusted bond by sending a boot request, if error not supportetd </description>
        /// </item>
        /// <item>
        /// <description>If data is returned but negotiation failed, then try create trusted bond with passcode.</description>
        /// </item>
        /// </list>
        /// </summary>
        private async Task<bool> EstablishTrustedBond(IHIPlatform platform, CancellationToken cancellationToken)
        {
            // Without stored bond information there is nothing to establish, so false sends the
            // caller on to validation and trusted bond creation.
            var trustedBondInformation = GetTrustedBondInformation(platform.Device.UUID);
            if (!trustedBondInformation.HasValue)
            {
                return false;
            }

            // Every path in the body returns or throws, so it runs once.
            for (; ; )
            {

                try
                {
                    // Cancellation returns true so that HandlePlatformState does not go on to
                    // validate and create a new bond.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return true;
                    }

                    await platform.EstablishTrustedBond(trustedBondInformation.Value);
                    return true;
                }
                catch (SharedIndexNotSupportedException e)
                {
                    Logger.Debug("SharedIndexNotSupportedException: {0}", e);
                    // An instrument that does not support the stored shared index falls back to
                    // creating a new trusted bond.
                    return false;
                }
                catch (AuthException e)
                {
                    Logger.Debug("AuthException: {0}", e);
                    // Rejected authentication is reported through AuthenticationError and then
                    // also leads to creating a new bond.
                    AuthenticationError?.Invoke(e);
                    return false;
                }
                catch (BLEDeviceWriteException e)
                {
                    Logger.Debug("BLEDeviceWriteException: {0}", e);
                    // Write failures are reported through BLEDeviceError and rethrown, so no new
                    // bond is attempted.
                    BLEDeviceError?.Invoke(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Requests OS-level bonding until the device is Bonded, at most three times with a 400 ms
        /// pause after each failure. Example: retryCount starts at 3 and --retryCount yields 2, 1,
        /// 0, allowing three CreateBond calls; the fourth check gives -1 and stops.
        /// </summary>
        private static async Task BondAutomatically(IHIPlatform platform, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var device = platform.Device;
            if (cancellationToken.IsCancellationRequested)
            {
                Logger.Trace("{0} Cancelling before bonding", device.UUID);
            }

            Logger.Trace("{0} streaming supported need bond", platform.Device.UUID);

            var retryCount = 3;
            while (!cancellationToken.IsCancellationRequested && device.BondedState != BLEBondState.Bonded && --retryCount >= 0)
            {
                Logger.Trace("{0} will not bond", device.UUID);
                await device.CreateBond();
                if (device.BondedState != BLEBondState.Bonded)
                {
                    Logger.Warn("{0} bond failed", device.UUID);

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        await Task.Delay(400, cancellationToken);
                    }
                }
                else
                {
                    Logger.Trace("{0}  bond succeeded", device.UUID);
                }
            }
        }

        /// <summary>
        /// Creates a new trusted bond for a platform whose stored bond could not be used. It first
        /// publishes that a trusted bond is required, with rechargeable support and form factor
        /// from the BLE identifier, ignoring failures there. It then creates the bond by passcode,
        /// asking OnPasscodeRequired, or by boot, and stores the result per device. Auth and BLE
        /// failures share one retry counter.
        /// </summary>
        private async Task CreateTrustedBond(IHIPlatform platform, CancellationToken cancellationToken)
        {
            // Captures the attempt's source at entry; the timeout handler cancels this one even if
            // the field has been replaced since.
            var cts = _cancelPollSource;
            try
            {
                var productInformation = await platform.GetBleIdentifier();
                //// Trusted bond information is mandatory in demo mode. So it fits in both HA and Bluetooth modes
                HearingSystemDescriptor.TrustedBondRequired = true;
                // A missing identifier leaves rechargeable support false and the form factor null.
                HearingSystemDescriptor.IsRechargeableSupported = productInformation?.BatterySize.IsRechargeableBattery() ?? false;
                HearingSystemDescriptor.FormFactor = productInformation?.FormFactor;
                HearingSystemDescriptor.TrustedBondMethod = HIPlatformTrustedBondMethod.TrustedBondCreated;
                TrustedBondPhase = ConnectionManagerTrustedBondPhase.NotTrustedConnected;
                this.TrustedBondRequired?.Invoke();
            }
            catch (Exception)
            {
                // ignored
            }

            //// for both passcode and trusted bond we want to
            //// - connect
            //// - sleep
            //// - launch trusted bond

            var retryCount = 5;
            // Example: retryCount 5 with --retryCount == 0 lets four failed attempts retry and
            // rethrows on the fifth, whatever mix of AuthNotAccepted, Auth and BLE device
            // exceptions caused them.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (platform.TrustedBondMethod == HIPlatformTrustedBondMethod.Passcode)
                    {
                        string passcode = string.Empty;
                        // Without a handler the passcode stays empty and is still sent.
                        if (OnPasscodeRequired != null)
                        {
                            passcode = await OnPasscodeRequired.Invoke(platform, cancellationToken);
                        }

                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        var trustedBondStorage = _deviceStorage;
                        var device = platform.Device;
                        var bondInformation = await platform.CreateTrustedBondUsingPasscode(passcode);

                        // The new bond is stored per device, which is what
                        // GetTrustedBondInformation returns on later connections.
                        trustedBondStorage.SaveTrustedBondInformation(device, bondInformation);
                    }
                    else
                    {
                        var trustedBondStorage = _deviceStorage;
                        var device = platform.Device;
                        var bondInformation = await platform.CreateTrustedBondUsingBoot(cancellationToken);
                        trustedBondStorage.SaveTrustedBondInformation(device, bondInformation);
                    }
                    break;
                }
                catch (BLEDeviceDisconnectedException)
                {
                    // A disconnect after the attempt was cancelled just ends bonding; otherwise it
                    // propagates to the caller.
                    if (cts.IsCancellationRequested)
                        break;
                    throw;
                }
                catch (TrustedBondTimeoutException)
                {
                    // The first timeout cancels the whole attempt, resets connections without
                    // touching descriptor or discover state, reports FailedTimeout and rethrows.
                    if (!cts.IsCancellationRequested)
                    {
                        cts.Cancel();
                        await Reset(false, false);
                        await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedTimeout);
                        throw;
                    }
                }
                catch (AuthNotAcceptedException e)
                {
                    if (--retryCount == 0)
                    {
                        AuthenticationError?.Invoke(e);
                        throw;
                    }
                }
                catch (AuthException e)
                {
                    if (--retryCount == 0)
                    {
                        AuthenticationError?.Invoke(e);
                        throw;
                    }
                }
                catch (BLEDeviceException e)
                {
                    if (--retryCount == 0)
                    {
                        BLEDeviceError?.Invoke(e);
                        throw;
                    }
                }
            }
        }

        // Validate instrument and apply state
        private async Task ValidateInstrument(IHIPlatform platform, CancellationToken cancelToken, bool checkIfPairingRequired)
        {
            // BLE failures during validation are swallowed only once the attempt is cancelled;
            // TerminateDiscoveryException from the checks always propagates.
            try
            {
                // The OS-pairing check runs only when the caller asks: the pairing-flow path
                // passes true, platform events and ConnectToDevice pass false.
                if (checkIfPairingRequired)
                {
                    await CheckIfShouldBePairedInOS(platform.Device);
                }

                await CheckIfInstrumentPlatformAreSupported(platform);
            }
            catch (BLEDeviceException)
            {
                if (!cancelToken.IsCancellationRequested)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Advances one platform by the given state, then maps the platform's current state to the
        /// overall trusted bond phase. Connected outside bond creation: use the stored bond, or
        /// validate and create one. Attached: validate, update phase and discover state, and attach
        /// to the system. Disconnected outside bond creation reports FailedHIsDisconnected and
        /// throws.
        /// </summary>
        private async Task HandlePlatformState(IHIPlatform platform, HIPlatformConnectionState state, bool check, CancellationToken cancellationToken)
        {
            Logger.Trace("{0} Start Platform State Change {1} in trusted bond {2} {3}", platform.Device.UUID, platform.State, platform.InTrustedBondCreation, TrustedBondPhase);

            if (state == HIPlatformConnectionState.Connected && !platform.InTrustedBondCreation)
            {
                if (!await EstablishTrustedBond(platform, cancellationToken))
                {
                    // This will throw an ArgumentOutOfRangeException when the user disconnects the device
                    await ValidateInstrument(platform, cancellationToken, check);

                    await CreateTrustedBond(platform, cancellationToken);
                }
            }
            else if (state == HIPlatformConnectionState.Attached)
            {
                // validate and apply to _foundDevices (means updating progress so must only be called once per platform)
                await ValidateInstrument(platform, cancellationToken, check);

                // Only when every platform collected in this attempt is Attached is the connection
                // reported as fully trusted.
                if (_hiPlatformsToBeAttached.All((e) => e.State == HIPlatformConnectionState.Attached))
                {
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.TrustedConnected;
                }

                // finally switch the SDM layer on and change the state
                SetDiscoverStates(ConnectionManagerDiscoverState.DiscoverKnownHIs, ConnectionManagerDiscoverIdleStatus.NotIdle);
                // Attachment binds the platform to its side and registers progress reporting;
                // ValidateInstrument above can throw TerminateDiscoveryException first, in which
                // case nothing is attached.
                await AttachPlatformToSystem(platform);
            }
            else if (state == HIPlatformConnectionState.Disconnected && !platform.InTrustedBondCreation)
            {
                // Keeps the current discover state and changes only the idle status, then throws
                // so the connecting caller stops.
                await SetDiscoverStates(DiscoverState, ConnectionManagerDiscoverIdleStatus.FailedHIsDisconnected);
                throw new BLEDeviceDisconnectedException(platform.Device);
            }
            else if (!_hiPlatformsToBeAttached.All((p) => p.State is HIPlatformConnectionState.ValidatingConnection or HIPlatformConnectionState.Attached) && _hiPlatformsToBeAttached.Any((p) => p.State == HIPlatformConnectionState.ValidatingConnection))
            {
                // Some platform is still validating while another is neither validating nor
                // attached, so the phase is left unchanged for now.
                Logger.Trace("{0} Leaving in state {1} {2}", platform.Device.UUID, platform.State, TrustedBondPhase);
                return;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The switch reads platform.State, not the state argument, so it reflects the platform
            // after the steps above; during bond creation a connected platform maps to BondLost
            // and a disconnected one to BondLostReconnecting.
            switch (platform.State)
            {
                case HIPlatformConnectionState.Disconnected:
                case HIPlatformConnectionState.Disconnecting:
                    TrustedBondPhase = platform.InTrustedBondCreation ? ConnectionManagerTrustedBondPhase.BondLostReconnecting : ConnectionManagerTrustedBondPhase.NoConnection;
                    break;

                case HIPlatformConnectionState.Connected:
                    TrustedBondPhase = platform.InTrustedBondCreation ? ConnectionManagerTrustedBondPhase.BondLost : ConnectionManagerTrustedBondPhase.DeviceConnected;
                    break;

                case HIPlatformConnectionState.Connecting:
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.StartingTrustedBond;
                    break;

                case HIPlatformConnectionState.ValidatingConnection:
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.WaitingForBoot;
                    break;

                case HIPlatformConnectionState.CreatingModelForHI:
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.Connecting;
                    break;

                case HIPlatformConnectionState.ModelCreatedForHI:
                    TrustedBondPhase = ConnectionManagerTrustedBondPhase.Connecting;
                    break;

                case HIPlatformConnectionState.Attached:
                    // Same all-attached rule as above; one attached platform among others still
                    // connecting leaves the phase unchanged.
                    if (_hiPlatformsToBeAttached.All((e) => e.State == HIPlatformConnectionState.Attached))
                    {
                        TrustedBondPhase = ConnectionManagerTrustedBondPhase.TrustedConnected;
                    }
                    break;
            }

            Logger.Trace("{0} End Platform State Change {1} {2}", platform.Device.UUID, platform.State, TrustedBondPhase);
        }

        /// <summary>
        /// Clears the candidate lists and disconnects every device for which a connect was
        /// attempted, clearing that list only after all disconnects finish.
        /// </summary>
        private async Task CleanUpCurrentConnectionState()
        {
            _devicesToConnect.Clear();
            _foundDevices.Clear();
            await Task.WhenAll(_connectedDevices.Select((BLE.IBLEDevice d) => d.Disconnect()));
            _connectedDevices.Clear();
        }

        #region Connection Manager Pause & Resume
        /// <summary>
        /// Setting a new value pushes it to every bound platform; setting the current value again
        /// does nothing.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    // When The connection manager is disabled, restore disable should be used
                    // when the connection manager is enabled, restore enable should be used    
                    _hiPlatformBindings.ForEach((p) => p.HIPlatform.Enabled = value);
                }
            }
        }

        /// <summary>
        /// Waits for every bound platform to disable before marking them disabled through Enabled;
        /// a failing platform makes the await throw and leaves Enabled unchanged.
        /// </summary>
        public async Task DisableConnections()
        {
            await Task.WhenAll(_hiPlatformBindings.Select((g, p) => g.HIPlatform.DisablePlatform()));
            this.Enabled = false;
        }

        /// <summary>
        /// Mirror of DisableConnections: platforms are resumed first and Enabled set to true only
        /// after all succeed.
        /// </summary>
        public async Task ResumeConnections()
        {
            await Task.WhenAll(_hiPlatformBindings.Select((g, p) => g.HIPlatform.ResumePlatform()));
            this.Enabled = true;
        }
        #endregion

        #region ConnectionManager events
        public ConnectionManagerDiscoverState DiscoverState { get; protected set; }
        public ConnectionManagerDiscoverIdleStatus DiscoverIdleStatus { get; protected set; }

        /// <summary>
        /// Single place where discover state and idle status change. It initializes the BLE manager
        /// and, unless BLE is Enabled, replaces the idle status with FailedUnauthorized. Listeners
        /// are told only when either value changes. Reaching Idle with OkCompleteSystem during the
        /// entry flow first bonds unbonded platforms and adds 0.05 progress before the event.
        /// </summary>
        private async Task SetDiscoverStates(ConnectionManagerDiscoverState discoverState, ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            _bleManager.Initialize();
            // Example: a request for Idle with OkCompleteSystem while BLE is off becomes Idle with
            // FailedUnauthorized.
            discoverIdleStatus = _bleManager.State == BLEState.Enabled ? discoverIdleStatus : ConnectionManagerDiscoverIdleStatus.FailedUnauthorized;
            if (discoverState != DiscoverState || discoverIdleStatus != DiscoverIdleStatus)
            {
                DiscoverState = discoverState;
                DiscoverIdleStatus = discoverIdleStatus;

                if (DiscoverState == ConnectionManagerDiscoverState.Idle && DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.OkCompleteSystem && _entryFlowBondingRequired)
                {
                    await BondIfRequired();
                    DiscoverProgress += .05;
                }

                DiscoverStateChanged?.Invoke(DiscoverState, DiscoverIdleStatus);
            }
        }

        /// <summary>
        /// Bonds each bound platform still Unbonded at OS level, one after another, with the
        /// bonding delay and 0.05 progress before each, then clears the entry-flow flag so later
        /// idle transitions do not bond again.
        /// </summary>
        private async Task BondIfRequired()
        {
            using (await _bondLock.LockAsync())
            {
                // The filter is evaluated lazily during the loop, so each platform's bond state is
                // read when its turn comes.
                var hiPlatformToBeBonded = _hiPlatformBindings.Where(p => p.HIPlatform.Device.BondedState == BLE.BLEBondState.Unbonded);

                foreach (var hiPlatform in hiPlatformToBeBonded)
                {
                    // On some mobile devices bonding is serialized so that only one device must connect at a time
                    Logger.Trace("Waiting 5 seconds between bond operations");
                    await Task.Delay(BLEConstants.BondingDelay); // empirically calculated.
                    DiscoverProgress += 0.05;

                    // We don't want to pause Discover progress as it will stop us to bond automaticall
                    await BondAutomatically(hiPlatform.HIPlatform, CancellationToken.None);
                }

                _entryFlowBondingRequired = false;
            }
        }

        // Keeping the value between 0..1
        public double DiscoverProgress
        {
            get { return _discoverProgress; }

            // Values above 1.0 are clamped; changes of 0.01 or less, infinity and NaN are dropped
            // without storing, so the next comparison is still against the last published value.
            // Example: from 0.50, setting 0.505 changes nothing, while 0.52 is stored and
            // published.
            private set
            {
                if (value > 1.0)
                {
                    value = 1.0;
                }

                // So we don't send event immediately
                if (Math.Abs(value - _discoverProgress) > .01 && !Double.IsInfinity(value))
                {
                    Logger.Trace("Discover progress {0}", value);
                    _discoverProgress = value;
                    DiscoverProgressChanged?.Invoke(DiscoverProgress);
                }
            }
        }


        public ConnectionManagerTrustedBondPhase TrustedBondPhase
        {
            get { return _trustedBondPhase; }
            // Traced on every set, but stored and published only when the phase actually changes.
            internal set
            {
                Logger.Trace("FastConnectionManager SetTrustedBondPhase: {0}", value);
                if (value != _trustedBondPhase)
                {
                    _trustedBondPhase = value;
                    TrustedBondPhaseChanged?.Invoke(TrustedBondPhase);
                }
            }
        }
        #endregion

        #region ensure a pairingprovider
        /// <summary>
        /// Asked for a passcode by CreateTrustedBond; when unset an empty passcode is sent.
        /// </summary>
        public PasscodeRequired? OnPasscodeRequired { set; get; }

        /// <summary>
        /// Pairing provider is null when running BLEConfigurator
        /// </summary>
        public bool AnyHearingInstrumentsPairedAtOSLevel()
        {
            return _pairingProvider != null && _pairingProvider.Configuration != PairingConfiguration.None;
        }
        #endregion        

        public void SuspendDiscovery()
        {
            // this is for the BLE configurator to stop forcing discovery
            EndPoll();
        }

        /// <summary>
        /// Starts a new poll, subject to all of StartPoll's guards.
        /// </summary>
        public void ResumeDiscovery()
        {
            StartPoll();
        }

        /// <summary>
        /// Starts first-time discovery; an attempt already running is cancelled and its connections
        /// and discover state reset before the new one begins.
        /// </summary>
        public async void TriggerDiscoveryAttempt(bool retryIfNoPairedHIsFound = false, Guid? seededDeviceIdLeft = null, Guid? seededDeviceIdRight = null)
        {

            if (_inDiscovery)
            {
                CancelDiscoveryAttempt();

                await Reset(false, true);
            }

            await TriggerDiscovery(seededDeviceIdLeft, seededDeviceIdRight);
        }

        /// <summary>
        /// The field is set to null before cancelling, so platform events raised during
        /// cancellation find no active attempt and are ignored.
        /// </summary>
        public void CancelDiscoveryAttempt()
        {
            var cancelPollSource = _cancelPollSource;
            _cancelPollSource = null;

            if (cancelPollSource != null)
            {
                Logger.Trace("Cancelling discovery attempt");
                cancelPollSource?.Cancel();

            }
        }

        /// <summary>
        /// Runs one discovery attempt under the discover lock with a fresh cancellation source.
        /// Without seeds it needs BLE on and an OS pairing configuration and then polls for LEA
        /// instruments; with seeds it locks in the given UUIDs, derives a binaural or monaural
        /// configuration and connects them directly. Termination counts as normal, other failures
        /// go to HandleTriggerException.
        /// </summary>
        private async Task TriggerDiscovery(Guid? seededDeviceIdLeft = null, Guid? seededDeviceIdRight = null)
        {
            if (_hearingModel.DemoMode)
            {
                return;
            }

            var oldSource = _cancelPollSource;
            _cancelPollSource = new CancellationTokenSource();
            var cancelPollSource = _cancelPollSource;

            try
            {
                // _inDiscovery changes ConnectToDevice's connect timeout;
                // _entryFlowBondingRequired arms OS bonding at the final idle transition.
                _inDiscovery = true;
                _entryFlowBondingRequired = true;

                if (oldSource != null)
                {
                    if (!oldSource.IsCancellationRequested)
                    {
                        oldSource.Cancel();
                    }
                }
                using (await _discoverLock.LockAsync(cancelPollSource.Token))
                {
                    Logger.Trace(nameof(TriggerDiscoveryAttempt));

                    HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Undecided;

                    // Previously locked-in UUIDs are cleared before the reset, so the attempt
                    // starts without a known system.
                    _persistenceManager.ClearLockInInstruments();

                    await Reset(descriptorState: true, discoverState: true);

                    if (!seededDeviceIdLeft.HasValue && !seededDeviceIdRight.HasValue)
                    {
                        // Unseeded discovery leaves the locked-in path off; AttachPlatformToSystem
                        // persists side UUIDs as platforms attach.
                        _persistenceManager.UsesLockedInInstrument(false);

                        Logger.Trace(nameof(TriggerDiscoveryAttempt));

                        if (_bleManager.State == BLE.BLEState.Enabled)
                        {
                            if (_pairingProvider != null)
                            {
                                // No OS pairing configuration leaves nothing to discover on this
                                // path.
                                if (_pairingProvider.Configuration == PairingConfiguration.None)
                                {
                                    await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedNoPairedHIs);
                                    return;
                                }

                                try // set None as status if nothing is found
                                {
                                    // Passes the current idle status, so only the discover state
                                    // changes here unless BLE state forces FailedUnauthorized.
                                    await SetDiscoverStates(ConnectionManagerDiscoverState.DiscoverUnknownHIs, DiscoverIdleStatus);

                                    await DiscoverHearingSystem(cancelPollSource.Token);

                                    if (!cancelPollSource.IsCancellationRequested)
                                    {
                                        // Supported is set only when the attempt finished without
                                        // being cancelled.
                                        HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Supported;
                                    }
                                }
                                catch (DiscoverNewHearingSystemException)
                                {
                                    // NOP strange but ok                            
                                }
                                catch (TerminateDiscoveryException)
                                {
                                    // Normal - Discovery aborted NO ERROR
                                }
                                catch (AuthNotAcceptedException e)
                                {
                                    // Rejected and blocked passcodes get their own idle statuses;
                                    // other failures become FailedUnexpectedError unless an idle
                                    // status is already set.
                                    HandleTriggerException(e, cancelPollSource, ConnectionManagerDiscoverIdleStatus.FailedTrustedBondAuthNotAccepted);
                                }
                                catch (PasscodeBlockedException e)
                                {
                                    HandleTriggerException(e, cancelPollSource, ConnectionManagerDiscoverIdleStatus.FailedTrustedBondAuthBlocked);
                                }
                                catch (Exception e)
                                {
                                    HandleTriggerException(e, cancelPollSource);
                                }
                            }
                            else
                            {
                                throw new Exception("Cannot call TriggerDiscoveryAttempt with no seed and without pairing provider");
                            }
                        }
                        else
                        {
                            await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedBluetoothOff);
                        }
                    }
                    else
                    {
                        // Seeded discovery turns on the locked-in path, so later StartPoll calls
                        // poll for this system.
                        _persistenceManager.UsesLockedInInstrument(true);
                        _foundDevices.Clear();

                        if (seededDeviceIdLeft.HasValue)
                        {
                            _foundDevices.Add(_bleManager.CreateDevice(seededDeviceIdLeft.Value));
                            _persistenceManager.LockInLeftInstrument(seededDeviceIdLeft.Value.ToString());
                        }

                        if (seededDeviceIdRight.HasValue)
                        {
                            _foundDevices.Add(_bleManager.CreateDevice(seededDeviceIdRight.Value));
                            _persistenceManager.LockInRightInstrument(seededDeviceIdRight.Value.ToString());
                        }

                        // Example: two seeds give 2 and Binaural; only a left seed gives 1 and
                        // MonauralLeft; only a right seed gives MonauralRight.
                        _devicesToFind = _foundDevices.Count;

                        HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;

                        if (_devicesToFind == 2)
                        {
                            HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.Binaural;
                        }
                        else if (seededDeviceIdLeft.HasValue)
                        {
                            HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                        }
                        else
                        {
                            HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                        }

                        try
                        {
                            await SetDiscoverStates(ConnectionManagerDiscoverState.DiscoverUnknownHIs, DiscoverIdleStatus);

                            await ConnectPlatformsAndHandlePlatformState(cancelPollSource.Token);

                            if (!cancelPollSource.IsCancellationRequested)
                            {
                                HearingSystemDescriptor.HearingSystemSupportedStatus = HearingSystemSupportedStatus.Supported;
                            }
                        }
                        catch (TerminateDiscoveryException)
                        {
                            // A terminated seeded attempt forgets the seeded UUIDs so StartPoll
                            // does not reconnect to them.
                            _persistenceManager.ClearLockInInstruments();
                            // Normal discovery termination - No Error
                        }
                        catch (Exception e)
                        {
                            _persistenceManager.ClearLockInInstruments();

                            HandleTriggerException(e, cancelPollSource);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures outside the inner handlers, including cancellation while waiting for
                // the discover lock, also go through HandleTriggerException, which only logs them
                // once the token is cancelled.
                HandleTriggerException(e, cancelPollSource);
            }

            _inDiscovery = false;
        }

        /// <summary>
        /// Reports a failed attempt once. If the token is already cancelled the exception is only
        /// logged; otherwise the token is cancelled first, so later exceptions of the same attempt
        /// are ignored, connections reset without touching descriptor or discover state, the poll
        /// source cleared and Idle reported. An existing idle status is kept; only NotIdle is
        /// replaced with the given one.
        /// </summary>
        private void HandleTriggerException(
            Exception ex,
            CancellationTokenSource token,
            ConnectionManagerDiscoverIdleStatus nextDiscoverIdleState = ConnectionManagerDiscoverIdleStatus.FailedUnexpectedError)
        {
            Logger.Warn(ex, "Got exception while discover hearing instruments");

            if (token.IsCancellationRequested)
            {
                return;
            }

            // before process butlet we must ensure the token is cancelled, so we skip double exceptions
            token.Cancel();
            Reset(false, false);
            _cancelPollSource = null;
            SetDiscoverStates(ConnectionManagerDiscoverState.Idle, DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.NotIdle ? nextDiscoverIdleState : DiscoverIdleStatus);
        }

        /// <summary>
        /// Polls the OS for devices exposing LeaService until at least _devicesToFind are present,
        /// then hands them to TriggerDiscoverPolledInstruments. After 15 polls without enough
        /// devices it reports which sides are missing, sets FailedHIsDisconnected and terminates by
        /// exception. Delays run 10, 50, 250, then 500 ms, so the fifteenth poll follows 10 + 50 +
        /// 250 + 11 × 500 = 5810 ms of delays.
        /// </summary>
        private async Task DiscoverHearingSystem(CancellationToken cancelToken)
        {
            int DelayBeforeNextPoll = 10;
            int pollCount = 0;

            CalculateDevicesToFind();


            while (!cancelToken.IsCancellationRequested)
            {

                var connectedInstruments = await _bleManager.RetrieveDevices(new List<Guid>() { BLEConstants.LeaService });
                pollCount++;

                // With _devicesToFind 0 the first poll already satisfies this, even when no device
                // is present.
                if (connectedInstruments.Count >= _devicesToFind) // load as needed
                {
                    await TriggerDiscoverPolledInstruments(connectedInstruments, cancelToken);
                    return;
                }

                if (pollCount == 15)
                {
                    await SetIncompleteSystemStatus(connectedInstruments);
                    await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedHIsDisconnected);
                    throw new TerminateDiscoveryException();
                }

                await Task.Delay(DelayBeforeNextPoll, cancelToken);
                DelayBeforeNextPoll = Math.Min(500, 5 * DelayBeforeNextPoll);
            }
        }

        /// <summary> This function will determin how many hears that are discovered</summary>
        /// <param name="connectedInstruments"></param>
        private async Task SetIncompleteSystemStatus(IReadOnlyList<BLE.IBLEDevice> connectedInstruments)
        {
            // Zero devices means both sides missing; a single device is resolved from the pairing
            // configuration, reading its side only for Both; two or more leave the status
            // unchanged.
            if (connectedInstruments.Count == 0)
            {
                HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
            }
            else if (connectedInstruments.Count == 1)
            {
                switch (_pairingProvider.Configuration)
                {
                    case PairingConfiguration.Left: HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteLeftSideMissing; break;
                    case PairingConfiguration.Right: HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteRightSideMissing; break;
                    case PairingConfiguration.Both: await ReportMissingSide(connectedInstruments); break;
                }
            }
        }

        /// <summary>
        /// Connects the first retrieved device, reads its LEA side characteristic and reports the
        /// opposite side as missing. A failed connect, a missing characteristic or empty data
        /// leaves the status unchanged.
        /// </summary>
        private async Task ReportMissingSide(IReadOnlyList<BLE.IBLEDevice> connectedInstruments)
        {
            BLE.IBLEDevice? connectedInstrument = connectedInstruments.FirstOrDefault();

            if (connectedInstrument != null)
            {
                if (await connectedInstrument.Connect(-1, true) == BLE.BLEDeviceState.Connected)
                {
                    var sideCharacteristic = await (await connectedInstrument.DiscoverService(BLEConstants.LeaService)).DiscoverCharacteristic(BLEConstants.LeaSide);
                    if (sideCharacteristic != null)
                    {
                        await sideCharacteristic.Read();

                        var data = sideCharacteristic.Data;
                        if (data != null && data.Length > 0)
                        {
                            // The first byte is collapsed to 0 for zero and 1 for anything else
                            // before the cast to HearingInstrumentSide.
                            var hearingInstrumentSide = (HearingInstrumentSide)(sideCharacteristic.Data[0] == 0 ? 0 : 1);

                            HearingSystemDescriptor.DiscoveredHearingSystemStatus = hearingInstrumentSide == HearingInstrumentSide.Left ?
                                                                                            DiscoveredHearingSystemStatus.IncompleteRightSideMissing :
                                                                                            DiscoveredHearingSystemStatus.IncompleteLeftSideMissing;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the state of tracked devices onto the instruments by exact string match of
        /// Guid.ToString() against each instrument's UUID: a Connected device gives Connected, any
        /// other state Paired, and an instrument without a matching device keeps its state.
        /// Parameters are right first, then left.
        /// </summary>
        private void HIStateSync(HearingInstrument rightInstrument, HearingInstrument leftInstrument)
        {
            foreach (var device in _connectedDevices)
            {
                var currentState = device.State == BLEDeviceState.Connected ? HearingInstrumentState.Connected : HearingInstrumentState.Paired;

                if (leftInstrument.UUID != null)
                {
                    if (device.UUID.ToString() == leftInstrument.UUID)
                    {
                        leftInstrument.State = currentState;
                    }
                }

                if (rightInstrument.UUID != null)
                {
                    if (device.UUID.ToString() == rightInstrument.UUID)
                    {
                        rightInstrument.State = currentState;
                    }
                }
            }
        }

        /// <summary> Update state on system update <br/>
        /// <seealso cref="_hearingSystemLive"/>
        /// </summary>
        private void AdjustSystemBasedOnPairingProvider()
        {
            // Both sides are cast to the concrete HearingInstrument so their state can be set.
            var HILeft = _hearingSystemLive.HILeft as HearingInstrument;
            var HIRight = _hearingSystemLive.HIRight as HearingInstrument;

            // Overwrite states
            if (_pairingProvider.Configuration == PairingConfiguration.None)
            {


                // With no OS pairing configuration the system is reported as both sides missing,
                // unless locked-in instruments are in use and scan-based discovery is enabled, in
                // which case states stay as they are.
                if (!_persistenceManager.UsesLockedInInstrument() || !_configurationManager.UseScanForDiscovery)
                {
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.None;

                    HILeft.State = HearingInstrumentState.NotUsed;
                    HIRight.State = HearingInstrumentState.NotUsed;
                }
            }
            else if (_pairingProvider.Configuration == PairingConfiguration.Both)
            {
                // For Both, the persisted bimodal side is set NotUsed and the system becomes
                // monaural on the other side: bimodal Left gives MonauralRight, bimodal Right
                // gives MonauralLeft, and None gives Binaural.
                var bimodalLockedIn = _persistenceManager.BimodalLockedIn();

                if (bimodalLockedIn == BimodalSide.None)
                {
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.Binaural;
                    HIStateSync(HIRight, HILeft);
                }
                else if (bimodalLockedIn == BimodalSide.Left)
                {
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                    HIStateSync(HIRight, HILeft);

                    // Set after HIStateSync so the unused side stays NotUsed even when a tracked
                    // device matched its UUID.
                    HILeft.State = HearingInstrumentState.NotUsed;
                }
                else
                {
                    HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                    HIStateSync(HIRight, HILeft);

                    HIRight.State = HearingInstrumentState.NotUsed;
                }
            }
            else if (_pairingProvider.Configuration == PairingConfiguration.Left)
            {

                HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                HIStateSync(HIRight, HILeft);

                HIRight.State = HearingInstrumentState.NotUsed;
            }
            else if (_pairingProvider.Configuration == PairingConfiguration.Right)
            {
                HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                HIStateSync(HIRight, HILeft);

                HILeft.State = HearingInstrumentState.NotUsed;
            }
        }

        /// <summary>
        /// Compares the LEA devices with those retrieved for the configured service UUIDs. Equal
        /// counts mean a complete system: states are aligned with pairing and every LEA device is
        /// connected and handled. A smaller nonzero count hands only the first service device to
        /// HandleCallanoPairedDevices; none reports both sides missing with FailedUnsupportedHIs.
        /// </summary>
        private async Task TriggerDiscoverPolledInstruments(List<BLE.IBLEDevice> connectedInstruments, CancellationToken cancelToken)
        {
            var retriveDevices = await _bleManager.RetrieveDevices(_serviceUuiDs);
            if (retriveDevices.Count == connectedInstruments.Count)
            {
                AdjustSystemBasedOnPairingProvider();
                HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;

                await Task.WhenAll(connectedInstruments.Select((e) => ConnectToDevice(e, cancelToken, true)));
            }
            else if (retriveDevices.Count > 0)
            {
                await HandleCallanoPairedDevices(retriveDevices[0], cancelToken);
            }
            else
            {
                HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.IncompleteBothSidesMissing;
                await SetDiscoverStates(ConnectionManagerDiscoverState.Idle, ConnectionManagerDiscoverIdleStatus.FailedUnsupportedHIs);
            }
        }

        /// <summary>
        /// Handles a system where only one instrument answers on the configured services: the
        /// expected count drops by one, the device's LEA side byte decides the monaural
        /// configuration and which bimodal side is persisted, then the device goes through
        /// ConnectToDevice so normal bonding and attachment follow.
        /// </summary>
        private async Task HandleCallanoPairedDevices(IBLEDevice gnDevice, CancellationToken cancelToken)
        {
            _devicesToFind--;

            var hiLeft = _hearingSystemLive.HILeft as HearingInstrument;
            var hiRight = _hearingSystemLive.HIRight as HearingInstrument;

            if (await gnDevice.Connect(-1, _mobileDeviceCapabilities.RequiredConnectionMethod == ConnectionMethod.Auto, cancelToken) == BLEDeviceState.Connected)
            {
                var service = await gnDevice.DiscoverService(BLEConstants.LeaService);

                if (service != null)
                {
                    var side = await service.DiscoverCharacteristic(BLEConstants.LeaSide);
                    await side.Read();
                    if (side.Data?.Length == 1)
                    {
                        // Side byte 1 gives MonauralRight with the right instrument Paired and
                        // Left persisted as bimodal side; any other single byte gives the mirror
                        // image. Data of another length leaves configuration and states unchanged
                        // but still marks the system complete.
                        if (side.Data[0] == 1)
                        {
                            HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralRight;
                            hiLeft.State = HearingInstrumentState.NotUsed;
                            hiRight.State = HearingInstrumentState.Paired;
                            _persistenceManager.BimodalLockedIn(BimodalSide.Left);
                        }
                        else
                        {
                            HearingSystemDescriptor.HearingSystemConfiguration = HearingSystemConfiguration.MonauralLeft;
                            hiLeft.State = HearingInstrumentState.Paired;
                            hiRight.State = HearingInstrumentState.NotUsed;
                            _persistenceManager.BimodalLockedIn(BimodalSide.Right);
                        }
                    }
                    HearingSystemDescriptor.DiscoveredHearingSystemStatus = DiscoveredHearingSystemStatus.Complete;
                }
            }
            // The device is disconnected whether or not the side read succeeded, then reconnected
            // through the normal connect path.
            await gnDevice.Disconnect();

            await ConnectToDevice(gnDevice, cancelToken, true);
        }

        /// <summary>
        /// Unloads the connection manager. Threads spawned by the connection manager should stop.
        /// </summary>
        public Task DisconnectAsync()
        {
            // Cancels the active attempt and returns the task that disconnects every tracked
            // device.
            Logger.Trace("ConnectionManager DisconnectAsync");
            return EndPoll();
        }

        /// <summary>
        /// Clears the stored trusted bond information.
        /// </summary>
        public void ClearTrustedBondInformation()
        {
            Logger.Trace("ConnectionManager ClearTrustedBondInformation");
            _deviceStorage.ClearTrustedBondInformation();
        }

        /// <summary>
        /// Looked up per device UUID in device storage; a missing entry makes EstablishTrustedBond
        /// return false and the first poll scan raise DiscoverNewHearingSystemException.
        /// </summary>
        public TrustedBondInformation? GetTrustedBondInformation(Guid uuid)
        {
            return _deviceStorage.GetTrustedBondInformation(uuid);
        }

        public IHIPlatformBinding GetHIPlatformBindingForHI(IHearingInstrument hearingInstrument)
        {
            // Returns null when the instrument's UUID is not a GUID or no binding has that device
            // UUID; SingleOrDefault throws if two bindings share it.
            if (Guid.TryParse(hearingInstrument.UUID, out Guid uuid))
            {
                return _hiPlatformBindings.SingleOrDefault((e) => e.HIPlatform.Device.UUID == uuid);
            }
            return null;
        }

        #region EventHandlers

        /// <summary>
        /// Raises the timeout event before logging; being protected virtual, a derived class can
        /// change how timeouts are reported.
        /// </summary>
        protected virtual void OnBleDeviceConnectionTimeout(BLE.IBLEDevice device)
        {
            this.BleDeviceConnectionTimeoutEvent?.Invoke(this, device);
            Logger.Debug("OnBleDeviceConnectionTimeout device: {0}", device.UUID);
        }
        #endregion
    }
}
