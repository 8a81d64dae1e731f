/*
 * Holds the app's two hearing systems, one for demo mode and one for live, and switches between
 * them when DemoMode changes, raising events whenever the current system is replaced. Construction
 * blocks until the LogManager singleton is resolved, then starts persistence setup without
 * awaiting it. That setup compares stored model and demo-configuration version numbers against the
 * current ones and, on a mismatch, blanks the persisted hearing-instrument JSON. It then writes
 * default demo instruments if either demo entry is empty. HearingModelFactory builds the model
 * lazily and declares LogManager and IPersistenceManager as the singletons it depends on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Common;
using Common.ErrorHandling;
using Common.Logging;
using Newtonsoft.Json;
using Persistence;
using CyveZo.App.HI;

namespace Model
{
    public class HearingModel : NotifyPropertyChangedBase, IHearingModel
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<HearingModel>();

        /// <summary>
        /// Raising this number makes the next start discard persisted instrument entries stored
        /// under an older version, for example a stored 29 against 30.
        /// </summary>
        internal const int HearingModelVersion = 30;
        internal const string HearingModelVersionKey = "model.hearing.model.version";

        internal const string DemoModeConfigurationVersionKey = "model.demo.mode.configuration.version";

        internal const string LockedInHILeftKey = "model.locked.in.hi.left";
        internal const string LockedInHIRightKey = "model.locked.in.hi.right";

        internal const string HearingInstrumentKeyPrefix = "model.hearinginstrument-";

        /// <summary>
        /// Compared against the locked-in UUIDs so that this value never has its instrument entry
        /// cleared.
        /// </summary>
        internal const string NotUsedHIUUID = "12345678-1234-1234-1234-FFFFFFFFFFFF";

        internal const string LeftHIDemoModeUUID = "12345678-1234-1234-1234-000000000000";
        internal const string RightHIDemoModeUUID = "12345678-1234-1234-1234-111111111111";
        internal const string UnknownBimodalUUID = "12345678-1234-1234-1234-555555555555";

        private readonly LogManager _logManager;
        private IPersistenceManager _persistenceManager;

        public event CurrentHearingSystemChanged CurrentHearingSystemChanged;
        public event EventHandler<HearingSystemChangedEventArgs> HearingSystemChanged;

        public bool RunningInDevice { get; }

        public bool RunningOnDroid { get; }

        internal string DemoModeConfigurationJSON { get; }

        /// <summary>
        /// Static fields assigned by each constructor call, so a later HearingModel instance
        /// replaces the delegate and factory seen by every reader of the static getters.
        /// </summary>
        private static GetDemoModeProgramName _getDemoModeProgramName;

        internal static GetDemoModeProgramName GetDemoModeProgramNameDeleg() => _getDemoModeProgramName;

        private static ICreator<HearingInstrumentCheckerBase> _hearingInstrumentCheckerFactory;
        internal static ICreator<HearingInstrumentCheckerBase> GetHearingInstrumentCheckerFactory() => _hearingInstrumentCheckerFactory;

        public ICreator<HearingInstrumentCheckerBase> HearingInstrumentCheckerFactory => GetHearingInstrumentCheckerFactory();

        internal IHearingSystem DemoHearingSystem { get; set; }
        public IHearingSystem LiveHearingSystem { get; set; }

        private IHearingSystem _currentHearingSystem;
        public IHearingSystem CurrentHearingSystem
        {
            get { return _currentHearingSystem; }
            private set
            {
                // Logs the DemoMode flag at the time of assignment, not which system is being
                // assigned.
                Logger.Trace("SetCurrentHearingSystem: {0} ", DemoMode ? "Demo" : "Live");
                if (value != _currentHearingSystem)
                {
                    // Keeps the outgoing system so both events can report old and new; nothing is
                    // raised when the same instance is assigned again.
                    var tmp = _currentHearingSystem;
                    _currentHearingSystem = value;
                    CurrentHearingSystemChanged?.Invoke(tmp, _currentHearingSystem);
                    HearingSystemChanged?.Invoke(this, new HearingSystemChangedEventArgs(tmp, _currentHearingSystem));
                }
            }
        }

        private bool _demoMode;
        public bool DemoMode
        {
            get { return _demoMode; }
            set
            {
                Logger.Trace("SetDemoMode: {0}", value);
                // Because of this check, setting the same value twice neither swaps the system nor
                // raises PropertyChanged.
                if (value != _demoMode) // Only do something if the value is changing.
                {
                    _demoMode = value;
                    // Swaps the system before PropertyChanged, so DemoMode listeners already see
                    // the matching CurrentHearingSystem.
                    CurrentHearingSystem = _demoMode ? DemoHearingSystem : LiveHearingSystem;
                    RaisePropertyChanged(() => DemoMode);
                }
            }
        }

        public HearingModel(bool runningInDevice, bool runningOnDroid, string demoModeConfigurationJSON, GetDemoModeProgramName getDemoModeProgramName, ICreator<HearingInstrumentCheckerBase> hearingInstrumentCheckerFactory)
        {
            Logger.Trace("HearingModel Constructor RunningInDevice: {0} RunningOnDroid: {1}", runningInDevice, runningOnDroid);

            this.RunningInDevice = runningInDevice;
            this.RunningOnDroid = runningOnDroid;
            this.DemoModeConfigurationJSON = demoModeConfigurationJSON;

            _getDemoModeProgramName = getDemoModeProgramName;
            _hearingInstrumentCheckerFactory = hearingInstrumentCheckerFactory;

            var taskLogManager = Singleton.Get<LogManager>();
            // Blocks the constructor until the singleton task finishes; LogMessage relies on
            // _logManager being set.
            taskLogManager.Wait();
            _logManager = taskLogManager.Result;

#pragma warning disable CS4014
            // Not awaited: the constructor continues once the method first yields, so
            // _persistenceManager and the stored settings may still be changing after construction
            // returns.
            InitialisePersistenceManager();
#pragma warning restore CS4014

            DemoHearingSystem = new HearingSystem(demoMode: true, demoModeConfigurationJSON: DemoModeConfigurationJSON);
            (DemoHearingSystem as HearingSystem).OwnerHM = this;
            LiveHearingSystem = new HearingSystem(demoMode: false, demoModeConfigurationJSON: "");
            (LiveHearingSystem as HearingSystem).OwnerHM = this;
            // DemoMode is still false here, so the live system becomes current; no handlers can be
            // attached yet, so the events have no listeners.
            CurrentHearingSystem = DemoMode ? DemoHearingSystem : LiveHearingSystem;
        }

        /// <summary>
        /// Raises both events with the same system as old and new, so subscribers re-read the
        /// current system even though it did not change.
        /// </summary>
        internal void TriggerSystemCompleted()
        {
            CurrentHearingSystemChanged?.Invoke(_currentHearingSystem, _currentHearingSystem);
            HearingSystemChanged?.Invoke(this, new HearingSystemChangedEventArgs(_currentHearingSystem, _currentHearingSystem));
        }

        internal void LogMessage(string title, string message)
        {
            Logger.Info("{0} - {1}", title, message);
            // Also sends the message to the LogManager as an info message.
            _logManager.PresentMessage(MessageLevel.Info, LogSource.ProtectedSystemProcess, title, message, null, null);
        }

        private async Task InitialisePersistenceManager()
        {
            Logger.Trace("InitialisePersistenceManager");
            _persistenceManager = await Singleton.Get<IPersistenceManager>();

            // A stored -1 is skipped, so a first run discards nothing and only records the current
            // version.
            var HMVersion = _persistenceManager.GetUserSettingAsInt(HearingModelVersionKey);
            if (HMVersion != -1 && HMVersion != HearingModelVersion)
            {
                Logger.Info("Discarding persisted hearing instrument content due to updated hearing model version");

                // Demo entries are blanked rather than removed; the empty-string check further
                // down then writes fresh defaults.
                _persistenceManager.SetUserSetting(HearingInstrumentSettingName(LeftHIDemoModeUUID), "");
                _persistenceManager.SetUserSetting(HearingInstrumentSettingName(RightHIDemoModeUUID), "");

                // Clears the entries of the locked-in left and right instruments as well, except
                // when the UUID is empty or equals NotUsedHIUUID.
                var lockedInLeftUUID = _persistenceManager.GetUserSettingAsString(LockedInHILeftKey);
                if (!string.IsNullOrEmpty(lockedInLeftUUID) && lockedInLeftUUID != NotUsedHIUUID)
                {
                    _persistenceManager.SetUserSetting(HearingInstrumentSettingName(lockedInLeftUUID), "");
                }

                // The right-side UUID comes from the extension helper, while the left side reads
                // LockedInHILeftKey directly.
                var lockedInRightUUID = ModelPersistenceSettingsExtension.LockInRightInstrument(_persistenceManager);
                if (!string.IsNullOrEmpty(lockedInRightUUID) && lockedInRightUUID != NotUsedHIUUID)
                {
                    _persistenceManager.SetUserSetting(HearingInstrumentSettingName(lockedInRightUUID), "");
                }

                // Flushes only on the discard path; the later SetUserSetting calls in this method
                // are not flushed here.
                _persistenceManager.FlushUserSettings();
            }

            // Written on every start, so the discard above happens once per version change.
            _persistenceManager.SetUserSetting(HearingModelVersionKey, HearingModelVersion);

            if (!string.IsNullOrEmpty(DemoModeConfigurationJSON))
            {
                // Same pattern as the model version: a stored version other than -1 that differs
                // from the configuration's Version clears both demo instruments. The new Version
                // is stored afterwards.
                var storedDMCVersion = _persistenceManager.GetUserSettingAsInt(DemoModeConfigurationVersionKey);
                var demoModeConfiguration = DemoModeConfiguration.LoadDemoModeConfiguration(DemoModeConfigurationJSON);
                if (storedDMCVersion != -1 && storedDMCVersion != demoModeConfiguration.Version)
                {
                    Logger.Info("Discarding persisted demo mode hearing instrument content due to updated demo mode configuration version");

                    _persistenceManager.SetUserSetting(HearingInstrumentSettingName(LeftHIDemoModeUUID), "");
                    _persistenceManager.SetUserSetting(HearingInstrumentSettingName(RightHIDemoModeUUID), "");
                }
                _persistenceManager.SetUserSetting(DemoModeConfigurationVersionKey, demoModeConfiguration.Version);
            }

            // Initialise HI data in case it hasn't been initialised yet
            if (_persistenceManager.GetUserSettingAsString(HearingInstrumentSettingName(LeftHIDemoModeUUID)) == "" ||
                _persistenceManager.GetUserSettingAsString(HearingInstrumentSettingName(RightHIDemoModeUUID)) == "")
            {
                // Creates one instrument per enum value; any side other than Left gets the right
                // demo UUID. If no configuration JSON is given, instruments are stored without
                // being attached to the demo platform.
                foreach (HearingInstrumentSide side in Enum.GetValues(typeof(HearingInstrumentSide)))
                {
                    var hearingInstrument = new HearingInstrument(side);
                    if (!string.IsNullOrEmpty(DemoModeConfigurationJSON))
                    {
                        await new HIPlatformBindingDemo(DemoModeConfigurationJSON).AttachHearingInstrumentToHIPlatform(hearingInstrument, null, false);
                    }
                    hearingInstrument.UUID = side == HearingInstrumentSide.Left ? LeftHIDemoModeUUID : RightHIDemoModeUUID;
                    // Stored as serialized JSON under the prefixed key, so both demo entries are
                    // non-empty on later starts and this block is skipped.
                    _persistenceManager.SetUserSetting(HearingInstrumentSettingName(hearingInstrument.UUID), JsonConvert.SerializeObject(hearingInstrument));
                }
            }
        }

        /// <summary>
        /// Builds the settings key for one instrument, for example "abc" becomes
        /// "model.hearinginstrument-abc".
        /// </summary>
        internal static string HearingInstrumentSettingName(string uuid)
        {
            return HearingInstrumentKeyPrefix + uuid;
        }
    }

    public class HearingModelFactory : IManagerFactory
    {
        /// <summary>
        /// The true initializer is always overwritten by the constructor argument.
        /// </summary>
        private readonly bool _runningInDevice = true;
        private readonly bool _runningOnDroid;
        private readonly string _demoModeConfigurationJSON;
        private readonly GetDemoModeProgramName _getDemoModeProgramName;
        private readonly ICreator<HearingInstrumentCheckerBase> _hearingInstrumentCheckerFactory;

        public HearingModelFactory(bool runningInDevice, bool runningOnDroid, string demoModeConfigurationJSON, GetDemoModeProgramName getDemoModeProgramName, ICreator<HearingInstrumentCheckerBase> hearingInstrumentCheckerFactory)
        {
            _runningInDevice = runningInDevice;
            _runningOnDroid = runningOnDroid;
            _demoModeConfigurationJSON = demoModeConfigurationJSON;
            _getDemoModeProgramName = getDemoModeProgramName;
            _hearingInstrumentCheckerFactory = hearingInstrumentCheckerFactory;
        }

        /// <summary>
        /// The model is built synchronously, and the result is wrapped in an already completed
        /// task.
        /// </summary>
        public Task<object> CreateInstance()
        {
            return Task.FromResult<object>(new HearingModel(_runningInDevice, _runningOnDroid, _demoModeConfigurationJSON, _getDemoModeProgramName, _hearingInstrumentCheckerFactory));
        }

        /// <summary>
        /// Lists the two singletons that the HearingModel constructor and
        /// InitialisePersistenceManager resolve through Singleton.Get.
        /// </summary>
        public List<Type> Dependencies => new List<Type>() { typeof(LogManager), typeof(IPersistenceManager) };

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Lazy;
    }
}
