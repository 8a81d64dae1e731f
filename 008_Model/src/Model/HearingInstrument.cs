/*
 * Holds the live and persisted state of one hearing instrument: connection state, battery,
 * volumes, gains, the program table, streaming and mix-in flags. It raises property-change
 * notifications so bound views follow that state. Most setters are internal and are fed by other
 * code, while the public async methods look up a platform binding through the IConnectionManager
 * singleton and call typed handles on the instrument. A fixed table of sixteen Program objects,
 * addressed by the byte value of ProgramIndex, backs every program list. Volume and gain setters
 * also store "last known" values into the selected program, and demo program changes read them
 * back. Demo mode is recognised by two fixed UUIDs and gates the public Set... methods; Json.NET
 * persists the [JsonProperty] members, and OnDeserialized rebuilds owner links and listeners
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Extentions;
using Common.Logging;
using Newtonsoft.Json;
using Nito.AsyncEx;
using CyveZo.App.HI;
using CyveZo.App.Model.Extensions;
using CyveZo.App.HI.BaseTypes;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.App.Tracing;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

using CyveZo.XPlatform.Helpers;

namespace Model
{
    /// <summary>
    ///  Hearing instrument. Instances are owned by the HearingSystem object
    /// </summary>
    public class HearingInstrument : NotifyPropertyChangedBase, IHearingInstrument
    {
        /// <summary>
        /// One static logger serves every instance, so each trace line starts with FormatSide() to
        /// tell the left and right instruments apart in a shared log.
        /// </summary>
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HearingInstrument>();
        /// <summary>
        /// Resolved by InitializeTracer from both constructors. The SelectedProgramIndex setter
        /// writes to it unconditionally, so it must be set before that setter can run, including
        /// during JSON population.
        /// </summary>
        private ITracer _tracer;

        /// <summary>
        ///  Raised when the user has initiated a program change
        /// </summary>
        public event ProgramChangeInitiated ProgramChangeInitiated;

        /// <summary>
        ///  Raised when a requested program change has been completed
        /// </summary>
        public event ProgramChangeCompleted ProgramChangeCompleted;

        /// <summary>
        ///  Raised when the connecting progrss has changed
        /// </summary>
        public event ConnectionProgressChanged ConnectionProgressChanged;

        /// <summary>
        /// Raised when the battery low melody has been played during and offline fitting.
        /// This can be used to start the melody timeout.
        /// </summary>
        public event BatteryLowMelodyPlayed BatteryLowMelodyPlayed;

        /// <summary>
        /// Lets other types in this assembly raise a change notification on this instrument for a
        /// property whose value depends on their own state, such as program data, since
        /// RaisePropertyChanged itself is not reachable from them.
        /// </summary>
        internal void RaiseDerivedPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Back-reference to the owning HearingSystem, kept out of JSON to avoid a cycle. It is
        /// null until the owner assigns it; WriteInstrumentName, SetDeviceVolume and OtherSide all
        /// read it, and the first two check for null first.
        /// </summary>
        [JsonIgnore] internal HearingSystem OwnerHS { get; set; }

        /// <summary>
        /// Label for log lines. Until a side has been assigned it returns "Unknown", so the enum's
        /// default value is not printed as if it were a real side.
        /// </summary>
        private string FormatSide()
        {
            if (!sideDetermined)
            {
                return "Unknown";
            }

            return Side.ToString();
        }

        /// <summary>
        /// Async lock exposed to callers that need to serialise async work against this instrument.
        /// It is excluded from JSON, so a deserialized instance gets a fresh lock.
        /// </summary>
        [JsonIgnore()] public Nito.AsyncEx.AsyncLock LockObject { get; } = new Nito.AsyncEx.AsyncLock();

        private string uuid = "";

        /// <summary>
        /// Changing from one set UUID to a different one first calls Reset, which wipes all runtime
        /// state including uuid, and only then stores the new value. Example: "A" to "B" resets and
        /// then stores "B"; setting no UUID to "A" stores without resetting; "A" to "A" does
        /// nothing and raises no notification. IsInDemoMode compares against this value.
        /// </summary>
        [JsonProperty]
        public string UUID
        {
            get
            {
                return uuid;
            }

            // The log line is written before the comparison, so repeated assignments of the same
            // UUID still appear in the trace even though they change nothing.
            internal set
            {
                logger.Trace("{0}: SetUUID: {1}", FormatSide(), value);
                if (value != uuid)
                {
                    if (uuid != "")
                    {
                        Reset();
                    }

                    uuid = value;
                    RaisePropertyChanged(() => UUID);
                }
            }
        }

        /// <summary>
        /// Raw fitting bytes that are persisted with the instrument. Reset does not clear them, so
        /// they survive a UUID change.
        /// </summary>
        [JsonProperty]
        public byte[] FittingData { get; internal set; }

        private bool isBatchUpdating;

        /// <summary>
        /// Publicly settable flag that raises a notification only on a real change. It is excluded
        /// from JSON and Reset does not touch it.
        /// </summary>
        [JsonIgnore]
        public bool IsBatchUpdating
        {
            get
            {
                return isBatchUpdating;
            }

            set
            {
                if (value != isBatchUpdating)
                {
                    isBatchUpdating = value;
                    RaisePropertyChanged("IsBatchUpdating");
                }
            }
        }

        bool isSeeded;

        /// <summary>
        /// Serialized flag that Reset clears. Its setter logs but raises no notification, so views
        /// do not observe changes to it.
        /// </summary>
        [JsonProperty]
        internal bool IsSeeded
        {
            get
            {
                return isSeeded;
            }

            set
            {
                logger.Trace("{0}: SetIsSeeded: {1}", FormatSide(), value);
                isSeeded = value;
            }
        }

        /// <summary>
        /// side is valid only once sideDetermined is true. Both the side constructor and JSON
        /// population through the private Side setter set that flag.
        /// </summary>
        private HearingInstrumentSide side;

        // True if _hearingInstrumentSide has been determined
        private bool sideDetermined;

        [JsonProperty]
        public HearingInstrumentSide Side
        {
            get
            {
                return side;
            }

            // FormatSide is evaluated before the fields change, so the trace shows the previous
            // label (for example "Unknown") next to the new value. Assigning here also marks the
            // side as determined.
            private set
            {
                logger.Trace("{0}: SetSide: {1}", FormatSide(), value);
                sideDetermined = true;
                side = value;
            }
        }

        // True if dependent properties are being raised
        internal bool RaisingDependentProperties = false;

        /// <summary>
        /// Backing field for State. Reset writes it directly, bypassing the transition logic in the
        /// setter.
        /// </summary>
        private HearingInstrumentState state;

        [JsonIgnore]
        public HearingInstrumentState State
        {
            get
            {
                return state;
            }
            // Transition rules: from NotUsed or Paired to Connecting, the RSSI average is cleared
            // and listeners are told, and session values are reset (progress 0.001,
            // fittingChanged, ongoing program change, last known volumes of each program). Leaving
            // Connected also clears RSSI. The new value is stored only after these steps, and the
            // dependent notifications are wrapped in RaisingDependentProperties.
            internal set
            {
                logger.Trace("{0}: SetState: {1}", FormatSide(), value);
                if (value != state)
                {
                    // We are just about to connect, so reset some vars which are used across pairing sessions to be sure
                    if ((state == HearingInstrumentState.NotUsed || state == HearingInstrumentState.Paired) &&
                        value == HearingInstrumentState.Connecting)
                    {
                        // OnRSSIUpdated runs before state is assigned, so the RSSI getter still
                        // sees the old state. For example, a demo instrument going from Connected
                        // to Paired reports the -32 demo values in this notification rather than
                        // the empty default.
                        rssiMovingAverage.Reset();
                        OnRSSIUpdated(RSSI);
                    }

                    if (state == HearingInstrumentState.Connected && value != HearingInstrumentState.Connected)
                    {
                        rssiMovingAverage.Reset();
                        OnRSSIUpdated(RSSI);
                    }

                    // Set the potential internal value to default if we are in a new session.
                    if ((state == HearingInstrumentState.NotUsed || state == HearingInstrumentState.Paired))
                    {
                        if (value == HearingInstrumentState.Connecting)
                        {
                            // Because the ConnectingProgress setter refuses to go below the stored
                            // value, every progress report in this session is raised to at least
                            // 0.001. A report of 0.0 is stored as 0.001.
                            connectingProgress = 0.001;
                            fittingChanged = false;
                            _ongoingProgramChange = false;
                            foreach (var program in AllPrograms)
                            {
                                ((Program) program).ResetLastKnownVolumes();
                            }
                        }
                    }

                    state = value;
                    RaisePropertyChanged(() => State);
                    // The flag tells listeners that ConnectingProgress and IsDeviceConnected are
                    // being re-announced as consequences of the State change rather than set on
                    // their own.
                    RaisingDependentProperties = true;
                    RaisePropertyChanged(() => ConnectingProgress);
                    RaisePropertyChanged(() => IsDeviceConnected);
                    RaisingDependentProperties = false;
                }
                else
                {
                    logger.Trace(" - Ignored (state not changed)");
                }
            }
        }

        /// <summary>
        /// Serialises WriteInstrumentName calls. Each call writes the program selector and then the
        /// name, and without the lock two concurrent calls could interleave and write a name under
        /// the other call's program index.
        /// </summary>
        private Common.AsyncLock _programNameLock = new Common.AsyncLock();

        /// <summary>
        /// Writes a program name to the instrument by selecting the program index and then writing
        /// the name, in that order. Nothing is sent in demo mode, when no platform binding or
        /// platform exists, or when the owner chain is not set.
        /// </summary>
        internal async Task WriteInstrumentName(ProgramIndex index, string name)
        {
            // With a null OwnerHS or OwnerHM the null-conditional chain yields null, which is not
            // equal to false, so an unowned instrument writes nothing.
            if (OwnerHS?.OwnerHM?.DemoMode == false)
            {
                using (await _programNameLock.LockAsync())
                {
                    IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
                    IHIPlatformBinding platformBinding = connectionManager.GetHIPlatformBindingForHI(this);

                    if (platformBinding != null && platformBinding.HIPlatform != null)
                    {
                        IHIPlatform api = platformBinding.HIPlatform;

                        GNProgramNameSelector programNameSelector = await api.Get<GNProgramNameSelector>();
                        GNProgramName programName = await api.Get<GNProgramName>();

                        // Write to the firmware program selector and program name handles 
                        await programNameSelector.SetProgramIndexSelector((byte) index);
                        await programName.SetProgramName(name);
                    }
                }
            }
        }

        [JsonIgnore]
        public bool IsInUse
        {
            get
            {
                // Any state other than NotUsed counts as in use, including Paired and Connecting.
                return state != HearingInstrumentState.NotUsed;
            }
        }

        [JsonIgnore]
        public double ConnectingProgress
        {
            // Reports the stored fraction only while Connecting, 1.0 once Connected and 0.0
            // otherwise. A stale connectingProgress left over from an earlier session never leaks
            // out through this getter.
            get
            {
                if (state == HearingInstrumentState.Connecting)
                {
                    return connectingProgress;
                }

                if (state == HearingInstrumentState.Connected)
                {
                    return 1.0;
                }

                return 0.0;
            }

            // The value is clamped to 0..1 and never drops below the stored value; it is stored
            // and announced only while Connecting. ConnectionProgressChanged is raised on every
            // call, even in other states. Example: stored 0.4, input 0.3 gives 0.4; input 1.7
            // gives 1.0; in the Paired state the value is discarded but the event still fires.
            internal set
            {
                value = value.Clamp(0.0, 1.0);
                if (value < connectingProgress)
                {
                    // force monotonically increasing
                    value = connectingProgress;
                }

                if (state == HearingInstrumentState.Connecting)
                {
                    logger.Trace("{0}: SetConnectingProgress: {1}", FormatSide(), value.ToString("0.00"));
                    connectingProgress = value;
                    RaisePropertyChanged(() => ConnectingProgress);
                }

                ConnectionProgressChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Not cleared by Reset. It is re-initialised only on the NotUsed/Paired to Connecting
        /// transition, and the getter hides any stale value outside Connecting.
        /// </summary>
        private double connectingProgress;

        /// <summary>
        /// Smoothing buffer for RSSI samples, constructed with 4. It is cleared on the first
        /// subscribe, on the last unsubscribe, on connect and disconnect transitions, and by Reset.
        /// </summary>
        private MovingAverage rssiMovingAverage = new MovingAverage(4);

        [JsonIgnore]
        public RSSIInfo RSSI
        {
            // An average of 0 is treated as "no reading" and yields RSSIInfo.Default(). A
            // connected demo instrument instead reports -32 for both values. Otherwise the latest
            // sample and the average are returned together.
            get
            {
                int rssiavgdB = rssiMovingAverage.Average;
                if (rssiavgdB == 0)
                {
                    RSSIInfo rssiInfo = RSSIInfo.Default();

                    if (IsInDemoMode() && State == HearingInstrumentState.Connected)
                    {
                        rssiInfo.CurrentValuedB = -32;
                        rssiInfo.MovingAveragedB = -32;
                    }

                    return rssiInfo;
                }

                // SetRSSI stores clamped values between -108 and -32, so a real reading is
                // reported here as a negative pair, for example latest -70 with an average of -64.
                return new RSSIInfo(rssiMovingAverage.LatestValue, rssiavgdB);
            }
        }

        private const string DefaultUUID = "";

        /// <summary>
        /// Internal code reads this field directly, for example IsSupportingNewChargingInterface
        /// and GainInfoDefault, while the public property hands out clones.
        /// </summary>
        private HearingInstrumentInfo info = HearingInstrumentInfo.Default();

        [JsonProperty]
        public HearingInstrumentInfo Info
        {
            get
            {
                // Returns a clone, so changing the returned object has no effect on the
                // instrument. Callers must modify the clone and assign it back, as
                // SetRechargeableStatus does.
                return info.Clone();
            }

            internal set
            {
                logger.Trace("{0}: SetInfo: {1}", FormatSide(), value);
                info = value.Clone();
                RaisePropertyChanged(() => Info);
            }
        }

        /// <summary>
        /// The default level equals the full threshold of 10, so a fresh or reset instrument that
        /// lacks the new charging interface reports IsBatteryFull as true.
        /// </summary>
        private const byte DefaultBatteryLevel = 10;
        private byte batteryLevel = DefaultBatteryLevel;

        [JsonIgnore]
        public byte BatteryLevel
        {
            get
            {
                return batteryLevel;
            }

            // Raises a notification even when the level is unchanged. It does not re-announce
            // IsBatteryLevelLow or IsBatteryFull, so views bound to those must refresh when
            // BatteryLevel changes.
            internal set
            {
                logger.Trace("{0}: SetBatteryLevel: {1}", FormatSide(), value);
                batteryLevel = value;
                RaisePropertyChanged(() => BatteryLevel);
            }
        }

        /// <summary>
        /// Battery thresholds compared inclusively. Example at level 4: a BAT45 rechargeable is not
        /// low (4 &gt; 2), a non-rechargeable is low (4 &lt;= 5). Level 10 or more counts as full
        /// on the level-based path.
        /// </summary>
        private const byte _batteryLevelFullThreshold = 10;
        private const byte _nonRechargeableBatteryLowLevelThreshold = 5;
        private const byte _rechargeableBatteryLowLevelThreshold = 2;

        [JsonIgnore]
        public bool IsBatteryLevelLow
        {
            get
            {
                // Rechargeability is decided by battery size alone (BAT45), read through the
                // cloning Info getter.
                if (BatteryChargingSupported)
                {
                    return BatteryLevel <= _rechargeableBatteryLowLevelThreshold;
                }
                else
                {
                    return BatteryLevel <= _nonRechargeableBatteryLowLevelThreshold;
                }
            }
        }

        [JsonIgnore]
        public bool IsBatteryFull
        {
            get
            {
                // On instruments with the new charging interface, fullness comes from the
                // maintenance flag and the battery level is ignored; the setter of
                // IsBatteryInMaintenance re-announces this property for that reason.
                if (IsSupportingNewChargingInterface)
                {
                    return IsBatteryInMaintenance;
                }
                else
                {
                    return batteryLevel >= _batteryLevelFullThreshold;
                }
            }
        }

        /// <summary>
        /// True only for a D2 instrument with a BAT45 battery whose form factor is ITC, ITE, MIH or
        /// CIC. It reads the info field directly, so it reflects the latest assigned Info.
        /// </summary>
        private bool IsSupportingNewChargingInterface
        {
            get
            {
                bool isD2 = this.info.IsD2;
                bool isRechargeable = this.info.ProductInfo.BatterySize == ProductInformationBatterySize.BAT45;
                bool isCorrectFormFactor = this.info.ProductInfo.FormFactor == ProductInformationFormFactor.ITC ||
                                           this.info.ProductInfo.FormFactor == ProductInformationFormFactor.ITE ||
                                           this.info.ProductInfo.FormFactor == ProductInformationFormFactor.MIH ||
                                           this.info.ProductInfo.FormFactor == ProductInformationFormFactor.CIC;
                return isD2 && isRechargeable && isCorrectFormFactor;
            }
        }

        [JsonIgnore]
        public bool BatteryChargingSupported
        {
            get
            {
                // Same BAT45 test as the rechargeable branch of IsBatteryLevelLow, so the two stay
                // consistent.
                return this.Info.ProductInfo.BatterySize == ProductInformationBatterySize.BAT45;
            }
        }

        private const HIBatteryChargingState DefaultBatteryChargingState = HIBatteryChargingState.NotCharging;
        private HIBatteryChargingState batteryChargingState = DefaultBatteryChargingState;

        [JsonIgnore]
        public HIBatteryChargingState BatteryChargingState
        {
            get
            {
                return batteryChargingState;
            }

            // Logs every call but raises a notification only on a real change. Reset restores
            // NotCharging without a notification.
            internal set
            {
                logger.Trace("{0}: SetBatteryChargerState: {1}", FormatSide(), value);
                if (batteryChargingState != value)
                {
                    batteryChargingState = value;
                    RaisePropertyChanged(() => BatteryChargingState);
                }
            }
        }

        private bool _isInCharger = false;
        [JsonIgnore]
        public bool IsInCharger
        {
            get
            {
                return this._isInCharger;
            }

            // Raises a notification only on a real change. Reset does not clear this flag.
            internal set
            {
                if (this._isInCharger != value)
                {
                    this._isInCharger = value;
                    RaisePropertyChanged(() => this.IsInCharger);
                }
            }
        }

        private bool _isInMaintenance = false;
        [JsonIgnore]
        public bool IsBatteryInMaintenance
        {
            get
            {
                return this._isInMaintenance;
            }

            // A change also raises IsBatteryFull, because that property is derived from this flag
            // on the new charging interface.
            internal set
            {
                if (this._isInMaintenance != value)
                {
                    this._isInMaintenance = value;
                    RaisePropertyChanged(() => this.IsBatteryInMaintenance);
                    RaisePropertyChanged(() => this.IsBatteryFull);
                }
            }
        }

        private const HILLBondState DefaultLLBondState = HILLBondState.Unbonded;
        private HILLBondState bondState = DefaultLLBondState;

        [JsonIgnore]
        public HILLBondState LLBondState
        {
            get
            {
                return bondState;
            }

            // Logs every call but notifies only on change. Reset restores Unbonded silently.
            internal set
            {
                logger.Trace("{0}: SetLLBondState: {1}", FormatSide(), value);
                if (bondState != value)
                {
                    bondState = value;
                    RaisePropertyChanged(() => LLBondState);
                }
            }
        }

        /// <summary>
        /// Serialized program table. Its list position must equal the byte value of each program's
        /// ProgramIndex, because GetProgramForIndex and GetSelectedProgram index it directly. The
        /// JSON constructor leaves it null, so it has to come from the serialized data.
        /// </summary>
        [JsonProperty]
        private List<Program> allPrograms;

        [JsonIgnore]
        public IReadOnlyList<IProgram> AllPrograms
        {
            get
            {
                // Hands out the live list behind a read-only interface rather than a copy. Every
                // other program list below is a newly filtered list built on each access.
                return allPrograms;
            }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> ManualPrograms
        {
            get
            {
                // Each access runs the filter again and allocates a new list, so callers that
                // iterate repeatedly should keep the result.
                return allPrograms.Where(p => p.IsManualProgram).ToList();
            }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> StreamingPrograms
        {
            get
            {
                return allPrograms.Where(p => p.IsStreamingProgram).ToList();
            }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> AutoPrograms
        {
            get
            {
                return allPrograms.Where(p => p.IsAutoProgram).ToList();
            }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> StdFeaturesPrograms
        {
            get
            {
                // Starts with the manual programs; on the Elektra platform and later it appends
                // the AutoPhone program and then the streaming programs, in that order.
                // OnDeserialized uses this list to decide which programs get feature descriptors.
                List<IProgram> programList = this.ManualPrograms.ToList();
                if (this.Info.ProductInfo.Platform >= ProductInformationPlatform.Elektra)
                {
                    programList.Add(this.GetProgramForIndex(ProgramIndex.AutoPhone));
                    programList.AddRange(this.StreamingPrograms);
                }

                return programList;
            }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> FittedPrograms
        {
            get
            {
                return allPrograms.Where(p => p.IsFitted).ToList();
            }
        }

        [JsonIgnore]
        public byte NbOfFittedManualPrograms
        {
            get
            {
                // The count is cast to byte, which is enough for a table of sixteen programs.
                return (byte) ManualPrograms.Count(p => p.IsFitted);
            }
        }

        [JsonIgnore]
        public bool HasAutoDAIManualProgram
        {
            get
            {
                // Uses the last fitted manual program in list order. Enumerable.Last throws
                // InvalidOperationException when no manual program is fitted.
                return ManualPrograms.Last(p => p.IsFitted).IsAutoDAIManualProgram;
            }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> FittedAutoPrograms
        {
            get
            {
                return AutoPrograms.Where(p => p.IsFitted).ToList();
            }
        }

        [JsonIgnore]
        public IReadOnlyList<IProgram> AvailablePrograms
        {
            get
            {
                return allPrograms.Where(p => p.IsAvailable).ToList();
            }
        }

        /// <summary>
        ///  Apply list of fitted programs (result from CHANGEPROG_GET_FITTED_PROGRAMS)
        /// </summary>
        public void ApplyFittedPrograms(BitVector fittedPrograms, bool updateChangeProgramAvailability = true)
        {
            // Bit i of the vector maps to the program at index i, so FlagCount must not exceed the
            // sixteen programs or GetProgramForIndex throws. On Elektra and later, non-DAI manual
            // programs also get availability equal to their fitted flag. Example: bits 1,1,0,0
            // make P1 and P2 available and P3 and P4 unavailable.
            for (int i = 0; i < fittedPrograms.FlagCount; i++)
            {
                Program p = (Program) GetProgramForIndex((ProgramIndex) i);
                p.IsFitted = fittedPrograms[i];

                if (updateChangeProgramAvailability)
                {
                    if (p.IsNonDaiManualProgram)
                    {
                        if (this.Info.ProductInfo.Platform >= ProductInformationPlatform.Elektra)
                        {
                            p.IsAvailable = p.IsFitted;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Apply list of available programs (result from CHANGEPROG_GET_AVAILABLE_PROGRAMS)
        /// </summary>
        public void ApplyAvailablePrograms(BitVector availablePrograms)
        {
            // Bit 0 switches the merge mode. When it is clear, incoming flags are ORed with the
            // current availability, so nothing becomes unavailable; when it is set, each program's
            // availability is replaced. Example: bit 0 clear, P2 currently available and bit 1
            // clear leaves P2 available.
            bool dontoverridebtb = !availablePrograms[0];
            for (int i = 0; i < availablePrograms.FlagCount; i++)
            {
                bool availableprogram = availablePrograms[i];

                Program p = (Program) GetProgramForIndex((ProgramIndex) i);

                if (dontoverridebtb)
                {
                    availableprogram |= p.IsAvailable;
                }

                p.IsAvailable = availableprogram;
            }
        }

        /// <summary>
        /// The flag seen by views; the counter below tracks nested start/finish requests so that
        /// only the outermost pair flips the flag.
        /// </summary>
        private bool _ongoingProgramChange = false;
        private int _ongoingProgramCounter = 0;

        [JsonIgnore]
        public bool OngoingProgramChange
        {
            get
            {
                return this._ongoingProgramChange;
            }

            // true adds one and false subtracts one; a result below zero is clamped to 0 and
            // ignored. Only 0 to 1 with true and 1 to 0 with false change the flag and raise
            // ProgramChangeInitiated or ProgramChangeCompleted. Example: true, true, false, false
            // gives counts 1, 2, 1, 0 and raises Initiated on the first call and Completed on the
            // last.
            internal set
            {
                this._ongoingProgramCounter += (value ? 1 : -1);

                // ignore underflow
                if (this._ongoingProgramCounter < 0)
                {
                    this._ongoingProgramCounter = 0;
                    return;
                }

                // ignore halves.. Only assign & raise on creation/completion
                if (this._ongoingProgramCounter <= 1)
                {
                    var creation = this._ongoingProgramCounter == 1 && value == true;
                    var completion = this._ongoingProgramCounter == 0 && value == false;
                    if (creation || completion)
                    {
                        this._ongoingProgramChange = value;
                        if (creation)
                        {
                            ProgramChangeInitiated?.Invoke();
                        }

                        if (completion)
                        {
                            ProgramChangeCompleted?.Invoke();
                        }

                        RaisePropertyChanged("OngoingProgramChange");
                    }
                }
            }
        }

        /// <summary>
        /// P1 is the selection after construction and after Reset.
        /// </summary>
        private const ProgramIndex DefaultSelectedProgramIndex = ProgramIndex.P1;
        private ProgramIndex selectedProgramIndex = DefaultSelectedProgramIndex;

        [JsonProperty]
        public ProgramIndex SelectedProgramIndex
        {
            get
            {
                return selectedProgramIndex;
            }

            // The change is ignored unless the target program is available. Otherwise the
            // device-connected latch may be set, and then demo and real instruments take different
            // paths. The _tracer calls around the body bracket the whole setter, including the
            // ignored case.
            set
            {
                string tracestart = "HearingInstrument.SelectedProgramIndex.Set";
                _tracer.Log("ProgramChange", tracestart + " start");
                _tracer.Log("ProgramChangeHearingInstrument1", tracestart + " start");
                _tracer.Log("ProgramChangeHearingInstrument2", tracestart + " start");
                logger.Trace("{0}: SetSelectedProgramIndex: {1}", FormatSide(), value);
                if (GetProgramForIndex(value).IsAvailable)
                {
                    // isDeviceConnected is only ever raised here, never cleared. Moving to BTB
                    // from another program sets it; in demo mode so does moving to StreamerA,
                    // StreamerB or StreamerC. Re-selecting the current program leaves it alone.
                    isDeviceConnected |= (selectedProgramIndex != value && value == ProgramIndex.BTB);

                    // going within the program streamer dynamically makes device connected true
                    isDeviceConnected |= (selectedProgramIndex != value
                                          && (value == ProgramIndex.StreamerA || value == ProgramIndex.StreamerB ||
                                              value == ProgramIndex.StreamerC) && IsInDemoMode());

                    if (IsInDemoMode())
                    {
                        // In demo mode the change completes synchronously: the counter goes 0 to 1
                        // and back, raising Initiated and then Completed inside this setter.
                        // ApplyProgramChange relies on that by subscribing before it assigns the
                        // index.
                        OngoingProgramChange = true;

                        // The demo path runs even when the index is unchanged, so re-selecting the
                        // current program reloads its stored volumes and gains.
                        this.SetProperty(ref this.selectedProgramIndex, value);
                        Program selectedProgram = (Program) GetSelectedProgram();
                        // Restores the volumes this program last had, falling back to the
                        // instrument defaults when none was recorded. Because these are field
                        // writes, no volume notifications are raised here.
                        microphoneVolume = selectedProgram.LastKnownMicrophoneVolume;
                        if (microphoneVolume.IsUndefined())
                        {
                            microphoneVolume = defaultMicrophoneVolume;
                        }

                        deviceVolume = selectedProgram.LastKnownDeviceVolume;
                        if (deviceVolume.IsUndefined())
                        {
                            deviceVolume = defaultDeviceVolume;
                        }

                        GainInfo lastKnownGainInfo = selectedProgram.LastKnownGainInfo;
                        // A program with no stored gains leaves gainInfo null, which makes the
                        // GainInfo getter return the fitted defaults.
                        gainInfo = lastKnownGainInfo?.Clone();

                        OngoingProgramChange = false;
                    }
                    else if (selectedProgramIndex != value)
                    {
                        // A real instrument only records the new index and sets the flag field
                        // directly, without the counter or ProgramChangeInitiated. The program
                        // change on the device and its completion are driven elsewhere.
                        _ongoingProgramChange = true;

                        selectedProgramIndex = value;
                        RaisePropertyChanged(() => SelectedProgramIndex);
                    }
                }
                else
                {
                    logger.Trace(" - Ignored (program is not available)");
                }

                _tracer.Log("ProgramChange", tracestart + " end");
                _tracer.Log("ProgramChangeHearingInstrument1", tracestart + " end");
                _tracer.Log("ProgramChangeHearingInstrument2", tracestart + " end");
            }
        }

        private const uint DefaultAvailableProgramsVersion = 0;
        private uint availableProgramsVersion = DefaultAvailableProgramsVersion;

        [JsonProperty]
        public uint AvailableProgramsVersion
        {
            get
            {
                return availableProgramsVersion;
            }

            // Serialized version number; it logs and notifies on every assignment. Reset restores
            // 0 without a notification.
            internal set
            {
                logger.Trace("{0}: SetAvailableProgramsVersion: {1}", FormatSide(), value);
                availableProgramsVersion = value;
                RaisePropertyChanged(() => AvailableProgramsVersion);
            }
        }

        /// <summary>
        /// Set by SetLastFittedId when a persisted id differs from the stored one. It is cleared
        /// when a new session moves the state from NotUsed or Paired to Connecting.
        /// </summary>
        private bool fittingChanged = false;

        [JsonIgnore]
        internal bool FittingChanged
        {
            get
            {
                return fittingChanged;
            }

            set
            {
                logger.Trace("{0}: SetFittingChanged: {1}", FormatSide(), value);
                fittingChanged = value;
            }
        }

        private const ulong DefaultLastFittedId = 0UL;
        /// <summary>
        /// Reset returns it to 0; it is written back to the instrument by PersistLastFittedID.
        /// </summary>
        private ulong lastFittedId = DefaultLastFittedId;

        [JsonProperty]
        public ulong LastFittedId
        {
            get
            {
                return lastFittedId;
            }

            set
            {
                // Public assignment always takes the persisting path, which updates FittingChanged
                // and raises notifications.
                SetLastFittedId(value, true);
            }
        }

        /// <summary>
        /// Fallback volume for programs without a stored value during demo program changes.
        /// SanityCheck rejects a zero or muted default.
        /// </summary>
        private Volume defaultMicrophoneVolume = Volume.Default();

        [JsonProperty]
        public Volume DefaultMicrophoneVolume
        {
            get
            {
                return defaultMicrophoneVolume;
            }

            // When the stored default is still Volume.Default() and a different, unmuted value
            // arrives, programs whose last unmuted attenuation still equals the default level get
            // the new level. Programs already changed keep theirs. Afterwards MicrophoneVolume is
            // re-announced as a dependent property.
            internal set
            {
                logger.Trace("{0}: SetDefaultMicrophoneVolume: {1}", FormatSide(), value);
                var default_volume = Volume.Default();
                if (defaultMicrophoneVolume == default_volume && value != default_volume && !value.Muted)
                {
                    // HI was started from state, transfer settings 
                    // Look for average gain microphone attenuation which was applied before connection
                    foreach (Program program in AllPrograms)
                    {
                        if (program.LastKnownUnmutedMicrophoneAttenuation
                            == default_volume.CurrentVolume)
                        {
                            program.LastKnownUnmutedMicrophoneAttenuation = value.CurrentVolume;
                        }
                    }
                }

                defaultMicrophoneVolume = value;
                RaisePropertyChanged(() => DefaultMicrophoneVolume);
                RaisingDependentProperties = true;
                RaisePropertyChanged(() => MicrophoneVolume);
                RaisingDependentProperties = false;
            }
        }

        private Volume defaultDeviceVolume = Volume.Default();

        [JsonProperty]
        public Volume DefaultDeviceVolume
        {
            get
            {
                return defaultDeviceVolume;
            }

            // Same seeding rule as DefaultMicrophoneVolume, applied to the programs' last unmuted
            // device attenuation, followed by a dependent DeviceVolume notification.
            internal set
            {
                logger.Trace("{0}: SetDefaultDeviceVolume: {1}", FormatSide(), value);
                var default_volume = Volume.Default();
                if (defaultDeviceVolume == default_volume && value != default_volume && !value.Muted)
                {
                    // HI was started from state, transfer settings 
                    // Look for average gain device attenuation which was applied before connection
                    foreach (Program program in AllPrograms)
                    {
                        if (program.LastKnownUnmutedDeviceAttenuation
                            == default_volume.CurrentVolume)
                        {
                            program.LastKnownUnmutedDeviceAttenuation = value.CurrentVolume;
                        }
                    }
                }

                defaultDeviceVolume = value;
                RaisePropertyChanged(() => DefaultDeviceVolume);
                RaisingDependentProperties = true;
                RaisePropertyChanged(() => DeviceVolume);
                RaisingDependentProperties = false;
            }
        }

        private Volume microphoneVolume = Volume.Default();

        [JsonIgnore]
        public Volume MicrophoneVolume
        {
            // When muted, the returned volume carries the selected program's last unmuted
            // attenuation as CurrentVolume while still reporting Muted. A mute popup can then show
            // the level that unmuting will restore.
            get
            {
                // If it's muted return the old value from the program (for popup)
                Volume muteCompliantVolume = microphoneVolume;
                if (microphoneVolume.Muted)
                {
                    Program selectedProgram = (Program) GetSelectedProgram();
                    muteCompliantVolume.CurrentVolume = selectedProgram.LastKnownUnmutedMicrophoneAttenuation;
                }

                return muteCompliantVolume;
            }

            // The value is recorded in the selected program before the field is updated, so a
            // later program change can restore it. The unmuted attenuation is updated only for
            // unmuted values, which keeps the pre-mute level. Nothing is sent to the device here.
            set
            {
                // Store value in currently selected program
                Program selectedProgram = (Program) GetSelectedProgram();
                selectedProgram.LastKnownMicrophoneVolume = value;
                if (value.Muted == false)
                {
                    selectedProgram.LastKnownUnmutedMicrophoneAttenuation = value.CurrentVolume;
                }

                logger.Trace("{0}: SetMicrophoneVolume: {1}", FormatSide(), value);
                microphoneVolume = value;
                RaisePropertyChanged(() => MicrophoneVolume);
            }
        }

        /// <summary>
        /// Updates the microphone volume for a specific program.
        /// This does not apply the change to the device.
        /// </summary>
        /// <param name="programIndex"></param>
        /// <param name="volume"></param>
        internal void SetMicrophoneVolumeForProgram(ProgramIndex programIndex, Volume volume)
        {
            // 0xFF stands for the selected program and is mapped before lookup. GetProgramForIndex
            // would throw for it because the table has only sixteen entries.
            if ((byte)programIndex == 0xFF)
            {
                programIndex = SelectedProgramIndex;
            }

            // Store value in the program with the specified index 
            var program = (Program) GetProgramForIndex(programIndex);
            program.LastKnownMicrophoneVolume = volume;
            if (volume.Muted == false)
            {
                program.LastKnownUnmutedMicrophoneAttenuation = volume.CurrentVolume;
            }

            logger.Trace("{0}: SetMicrophoneVolumeForProgram: " + programIndex + " Volume: " + volume.ToString());

            // The current microphone volume is overwritten even when programIndex names a program
            // other than the selected one.
            microphoneVolume = volume;
            RaisePropertyChanged(() => MicrophoneVolume);
        }

        private Volume deviceVolume = Volume.Default();

        [JsonIgnore]
        public Volume DeviceVolume
        {
            get
            {
                // If it's muted return the old value from the program (for popup)
                Volume muteCompliantVolume = deviceVolume;
                if (deviceVolume.Muted)
                {
                    Program selectedProgram = (Program) GetSelectedProgram();
                    muteCompliantVolume.CurrentVolume =
                        selectedProgram.LastKnownUnmutedDeviceAttenuation;
                }

                return muteCompliantVolume;
            }

            set
            {
                // Routed through SetDeviceVolume with fromOtherSide false, so a user change may be
                // mirrored to the other ear.
                SetDeviceVolume(value);
            }
        }

        /// <summary>
        /// Records the value in the selected program, updates the field and, unless the call came
        /// from the other side, lets HandleTSGDeviceVolume mirror it. The mirrored call passes
        /// fromOtherSide true, which stops the other instrument from mirroring back and recursing.
        /// </summary>
        private void SetDeviceVolume(Volume value, bool fromOtherSide = false)
        {
            // Store value in currently selected program
            Program selectedProgram = (Program) GetSelectedProgram();
            selectedProgram.LastKnownDeviceVolume = value;
            if (value.Muted == false)
            {
                selectedProgram.LastKnownUnmutedDeviceAttenuation = value.CurrentVolume;
            }

            logger.Trace("{0}: SetDeviceVolume: {1}", FormatSide(), value);
            deviceVolume = value;

            if (OwnerHS != null && fromOtherSide == false)
            {
                HandleTSGDeviceVolume(selectedProgram, deviceVolume);
            }

            RaisePropertyChanged(() => DeviceVolume);
        }

        private void HandleTSGDeviceVolume(IProgram selectedProgram, Volume deviceVolume)
        {
            // Mirroring happens only when this program has TSG enabled on a Dooku-or-later
            // instrument, the other side exists, selects the same program index and has TSG
            // disabled there.
            if (selectedProgram.TSGEnabled && this.info.IsAtLeastDooku)
            {
                var otherSideHI = OtherSide;

                if (otherSideHI != null)
                {
                    IProgram otherSideSelectedProgram = otherSideHI.GetSelectedProgram();

                    if (selectedProgram.Index == otherSideSelectedProgram.Index && !otherSideSelectedProgram.TSGEnabled)
                    {
                        otherSideHI.SetDeviceVolume(deviceVolume, fromOtherSide: true);
                    }
                }
            }
        }

        private HearingInstrument OtherSide
        {
            get
            {
                // Left maps to the right instrument and every other side to the left one. OwnerHS
                // must be set, which SetDeviceVolume checks first; the as-cast yields null for an
                // owner slot that is not a HearingInstrument.
                return (this.Side == HearingInstrumentSide.Left ? this.OwnerHS.HIRight : this.OwnerHS.HILeft) as
                    HearingInstrument;
            }
        }

        /// <summary>
        /// Unlike SetMicrophoneVolumeForProgram there is no 0xFF mapping, and unlike
        /// SetDeviceVolume there is no TSG mirroring. The current device volume is overwritten
        /// whichever program is named.
        /// </summary>
        internal void SetDeviceVolumeForProgram(ProgramIndex programIndex, Volume volume)
        {
            // Store value in the program with the specified index
            Program program = (Program) GetProgramForIndex(programIndex);
            program.LastKnownDeviceVolume = volume;
            if (volume.Muted == false)
            {
                program.LastKnownUnmutedDeviceAttenuation = volume.CurrentVolume;
            }

            logger.Trace("{0}: SetDeviceVolumeForProgram: {1} Volume: {2}", FormatSide(), programIndex, volume);
            deviceVolume = volume;
            RaisePropertyChanged(() => DeviceVolume);
        }

        [JsonIgnore]
        public bool HasDevice
        {
            get
            {
                // Delegates to the selected program, so its value changes with program selection;
                // MixInState re-announces it on change.
                return GetSelectedProgram().HasDevice;
            }
        }

        /// <summary>
        /// Latched connection flag that the getter consults only for DeviceStreamer programs.
        /// </summary>
        private bool isDeviceConnected = false;

        [JsonIgnore]
        public bool IsDeviceConnected
        {
            // Checked in this order: not Connected gives false; iPhone mix-in on a streamer
            // program gives true; any other mix-in gives false; then the program category decides.
            // Example: Connected, no mix-in, Telecoil gives true regardless of the latch; a
            // NoDevice program gives true only with TSG enabled on a Dooku-or-later instrument.
            get
            {
                // IsDeviceConnected == false if HI is not connected
                if (State != HearingInstrumentState.Connected)
                {
                    return false;
                }

                if (MixInState == HIMixInState.iPhoneMixIn && GetSelectedProgram().Category ==
                    ProgramCategory.DeviceStreamer) {
                        return true;
                    }

                // IsDeviceConnected == false if HI is in MixIn state of any kind
                if (MixInState != HIMixInState.NoMixIn)
                {
                    return false;
                }

                // IsDeviceConnected == TRUE if selected program is NoDevice
                // Unless it is a Standard features program where the TSG DEVICE is connected explicitly.
                switch (GetSelectedProgram().Category)
                {
                    case ProgramCategory.NoDevice:
                        return Info.IsAtLeastDooku && GetSelectedProgram().TSGEnabled;
                    case ProgramCategory.DeviceTelecoil:
                        return true;
                    case ProgramCategory.DeviceAudioInput:
                        return true;
                    case ProgramCategory.DeviceStreamer:
                        return isDeviceConnected;
                    default:
                        // MIH and MIC Programs
                        return Info.IsAtLeastDooku && GetSelectedProgram().TSGEnabled;
                }
            }

            // Stores the raw latch and notifies, but the getter may still report a different value
            // depending on state, mix-in and category.
            internal set
            {
                logger.Trace("{0}: SetIsDeviceConnected: {1}", FormatSide(), value);
                isDeviceConnected = value;
                RaisePropertyChanged(() => IsDeviceConnected);
            }
        }

        [JsonIgnore]
        public bool MixInSupported
        {
            get
            {
                // Mix-in support follows the Dooku-or-later check on the product info.
                return Info.IsAtLeastDooku;
            }
        }

        private const HIMixInState DefaultMixInState = HIMixInState.NoMixIn;
        private HIMixInState mixInState = DefaultMixInState;

        [JsonIgnore]
        public HIMixInState MixInState
        {
            get
            {
                return mixInState;
            }

            // A change also re-announces HasDevice, IsDeviceConnected and IsStreamingAudio,
            // because the getters of the last two read MixInState.
            set
            {
                logger.Trace("{0}: SetMixInState: {1}", FormatSide(), value);
                if (mixInState != value)
                {
                    mixInState = value;
                    RaisePropertyChanged(() => MixInState);
                    RaisingDependentProperties = true;
                    RaisePropertyChanged(() => HasDevice);
                    RaisePropertyChanged(() => IsDeviceConnected);
                    RaisePropertyChanged(() => IsStreamingAudio);
                    RaisingDependentProperties = false;
                }
            }
        }

        private const bool DefaultIsStreamingAudio = false;
        private bool isStreamingAudio = DefaultIsStreamingAudio;

        [JsonIgnore]
        public bool IsStreamingAudio
        {
            // In demo mode or before Dooku, the value is derived: streaming programs and auto
            // programs other than AutoPhone count as streaming, otherwise any mix-in does. From
            // Dooku on, outside demo, the stored flag from the setter is returned.
            get
            {
                if (IsInDemoMode() || this.Info.IsAtLeastDooku == false)
                {
                    Program selectedProgram = (Program) GetSelectedProgram();
                    if (selectedProgram.IsStreamingProgram)
                    {
                        return true;
                    }

                    // workaround for cin063 / cmo164810
                    if (selectedProgram.IsAutoProgram && selectedProgram.Index != ProgramIndex.AutoPhone)
                    {
                        return true;
                    }

                    return MixInState != HIMixInState.NoMixIn;
                }
                else
                {
                    return isStreamingAudio;
                }
            }

            // Stores and notifies on change, but in demo mode or before Dooku the getter ignores
            // this stored value.
            set
            {
                logger.Trace("{0}: SetIsStreamingAudio: {1}", FormatSide(), value);
                if (isStreamingAudio != value)
                {
                    isStreamingAudio = value;
                    RaisePropertyChanged(() => IsStreamingAudio);
                }
            }
        }

        private bool isRemoteControlPaired = false;

        [JsonProperty]
        public bool IsRemoteControlPaired
        {
            get
            {
                return isRemoteControlPaired;
            }

            internal set
            {
                // Logs and notifies on each assignment; Reset clears it silently.
                logger.Trace("{0}: SetIsRemoteControlPaired: {1}", FormatSide(), value);
                isRemoteControlPaired = value;
                RaisePropertyChanged(() => IsRemoteControlPaired);
            }
        }

        private bool isBTBPaired = false;

        [JsonProperty]
        public bool IsBTBPaired
        {
            get
            {
                return isBTBPaired;
            }

            internal set
            {
                // Logs and notifies on each assignment; Reset clears it silently.
                logger.Trace("{0}: SetIsBTBPaired: {1}", FormatSide(), value);
                isBTBPaired = value;
                RaisePropertyChanged(() => IsBTBPaired);
            }
        }

        private const bool DefaultSatisfyActivated = false;
        private bool satisfyActivated = DefaultSatisfyActivated;

        [JsonProperty]
        public bool SatisfyActivated
        {
            get
            {
                return satisfyActivated;
            }

            // Also re-announces OngoingSatisfy, which combines this flag with SatisfyProgress.
            internal set
            {
                logger.Trace("{0}: SetSatisfyActivated: {1}", FormatSide(), value);
                satisfyActivated = value;
                RaisePropertyChanged(() => SatisfyActivated);
                RaisePropertyChanged(() => OngoingSatisfy);
            }
        }

        /// <summary>
        /// 32767 doubles as the idle value: Satisfy counts as ongoing only while activated and the
        /// progress is below it. SanityCheck rejects anything above it.
        /// </summary>
        private const ushort DefaultSatisfyProgress = 32767;
        private ushort satisfyProgress = DefaultSatisfyProgress;

        [JsonProperty]
        public ushort SatisfyProgress
        {
            get
            {
                return satisfyProgress;
            }

            // Logged in hex; example: 0x1000 while activated makes OngoingSatisfy true, while
            // 0x7FFF (32767) makes it false.
            internal set
            {
                logger.Trace("{0}: SetSatisfyProgress: 0x{1}", FormatSide(), value.ToString("X04"));
                satisfyProgress = value;
                RaisePropertyChanged(() => SatisfyProgress);
                RaisePropertyChanged(() => OngoingSatisfy);
            }
        }

        [JsonIgnore]
        public bool OngoingSatisfy
        {
            get
            {
                return SatisfyActivated && SatisfyProgress < DefaultSatisfyProgress;
            }
        }

        /// <summary>
        /// Cleared by Reset together with the other transient flags.
        /// </summary>
        internal bool OngoingGainInfoAlignment;

        private const bool DefaultGainInfoEnabled = true;
        private bool gainInfoEnabled = DefaultGainInfoEnabled;

        [JsonProperty]
        public bool GainInfoEnabled
        {
            get
            {
                return gainInfoEnabled;
            }

            // Serialized flag; Reset restores the default of true without a notification.
            internal set
            {
                logger.Trace("{0}: SetGainInfoEnabled: {1}", FormatSide(), value);
                gainInfoEnabled = value;
                RaisePropertyChanged(() => GainInfoEnabled);
            }
        }

        /// <summary>
        /// Builds the fitted gain values from the current info field.
        /// IsSelectedProgramAtFittedValues and ResetSelectedProgramToFittedValues compare against
        /// it.
        /// </summary>
        private GainInfo GainInfoDefault()
        {
            return Model.GainInfo.Default(info);
        }

        /// <summary>
        /// Set only for the duration of one SetGainInfo call, so the GainInfo setter can tell a
        /// silent update from a user change.
        /// </summary>
        private bool suppressGainInfoMelody = false;

        private GainInfo gainInfo = null;
        [JsonIgnore]
        public GainInfo GainInfo
        {
            get
            {
                // A null field means no override has been set, so the fitted defaults are
                // returned; otherwise a clone is returned and callers must assign back to apply
                // changes.
                if (gainInfo == null)
                {
                    return GainInfoDefault();
                }

                return gainInfo.Clone();
            }

            // Both crossover selectors at 0 Hz are replaced by 1000 Hz and 3000 Hz before anything
            // else. The passed object itself is modified, not a copy.
            set
            {
                // This avoids both sliders being at zero which makes the HA not work properly
                // It can happen IRL when full gain is used in the Bass/Treble modules while clipping control is off
                if (value.CrossoverFrequencySelectorsSupported
                    && value.CrossoverFrequencyLowSelector == GainInfo.CrossoverFrequencySelectorType.Freq0Hz
                    && value.CrossoverFrequencyHighSelector == GainInfo.CrossoverFrequencySelectorType.Freq0Hz)
                {
                    value.CrossoverFrequencyLowSelector = GainInfo.CrossoverFrequencySelectorType.Freq1000Hz;
                    value.CrossoverFrequencyHighSelector = GainInfo.CrossoverFrequencySelectorType.Freq3000Hz;
                }

                // Outside Satisfy the value is stored in the selected program and in the field,
                // and a VolumeChange melody plays when it differs from the current gains and
                // melodies are not suppressed. During Satisfy only a switch between the P4/P5 and
                // P6/Dooku gain families is accepted.
                if (OngoingSatisfy == false)
                {
                    Program selectedProgram = (Program) GetSelectedProgram();
                    selectedProgram.LastKnownGainInfo = value.Clone();
                    // The comparison runs before the field is replaced; with a null field the
                    // current gains are the fitted defaults, so a first value equal to the
                    // defaults plays no melody.
                    bool playMelody = (value != this.GainInfo) && !suppressGainInfoMelody;

                    logger.Trace("{0}: SetGainInfo: {1}", FormatSide(), value);
                    gainInfo = value.Clone();

                    if (playMelody)
                    {
                        Melody = HearingInstrumentMelody.VolumeChange;
                    }
                }
                else if ((this.GainInfo.IsP4P5 && (value.IsP6 || value.IsDooku))
                         || ((this.GainInfo.IsP6 || this.GainInfo.IsDooku) && value.IsP4P5) )
                {
                    // we allow platform change during ongoing satisfy
                    logger.Trace("{0}: SetGainInfo: {1}", FormatSide(), value);
                    gainInfo = value.Clone();
                }

                // Raised in every branch, including when a value is dropped during Satisfy, so
                // listeners re-read the unchanged gains.
                RaisePropertyChanged(() => this.GainInfo);
            }
        }

        /// <summary>
        /// Toggles suppressGainInfoMelody around the property setter. With playMelody false the
        /// value is stored as usual but no melody is played.
        /// </summary>
        public void SetGainInfo(GainInfo gainInfoParam, bool playMelody = true)
        {
            suppressGainInfoMelody = !playMelody;
            this.GainInfo = gainInfoParam;
            suppressGainInfoMelody = false;
        }

        /// <summary>
        /// With persist true, FittingChanged becomes true when the id differs from the stored one,
        /// and LastFittedId and State are re-announced. With persist false the id is stored
        /// silently. Example: stored 0x10, new 0x11 sets FittingChanged true; new 0x10 sets it
        /// false.
        /// </summary>
        public void SetLastFittedId(ulong id, bool persist)
        {
            logger.Trace("{0}: SetLastFittedId: 0x{1}", FormatSide(), id.ToString("X016"));
            if (persist)
            {
                FittingChanged = !(lastFittedId == id);
                lastFittedId = id;
                RaisePropertyChanged(() => LastFittedId);
                RaisePropertyChanged(() => State);
            }
            else
            {
                lastFittedId = id;
            }
        }

        private bool _enableStickyVolumeControl = false;

        public bool EnableStickyVolumeControl
        {
            get
            {
                return this._enableStickyVolumeControl;
            }

            // Public and not serialized through a JsonProperty attribute; each assignment
            // notifies, even with the same value.
            set
            {
                this._enableStickyVolumeControl = value;
                this.RaisePropertyChanged(() => this.EnableStickyVolumeControl);
            }
        }

        
        private bool _sealingStatus;

        [JsonIgnore]
        public bool SealingStatus
        {
            get
            {
                return this._sealingStatus;
            }

            // Notifies on each assignment; Reset does not clear it.
            set
            {
                this._sealingStatus = value;
                this.RaisePropertyChanged(() => this.SealingStatus);
            }
        }

        private FactoryResetState _factoryResetState = FactoryResetState.Idle;

        [JsonIgnore]
        public FactoryResetState FactoryResetState
        {
            get
            {
                return this._factoryResetState;
            }

            // Notifies on each assignment; Reset leaves the last factory reset state in place.
            set
            {
                this._factoryResetState = value;
                this.RaisePropertyChanged(() => this.FactoryResetState);
            }
        }

        /// <summary>
        /// Stays null until ReadSupportedFeatures finds a feature-support handle, so callers must
        /// handle null. Reset does not clear it.
        /// </summary>
        private List<SupportedFeatures> _supportedFeatures = null;

        [JsonIgnore]
        public List<SupportedFeatures> SupportedHIFeatures
        {
            get
            {
                return this._supportedFeatures;
            }

            set
            {
                this._supportedFeatures = value;
                this.RaisePropertyChanged(() => this.SupportedHIFeatures);
            }
        }

        private const HearingInstrumentMelody DefaultMelody = HearingInstrumentMelody.Idle;
        private HearingInstrumentMelody melody = DefaultMelody;

        [JsonIgnore]
        public HearingInstrumentMelody Melody
        {
            get
            {
                return melody;
            }

            // Notifies even when the value is unchanged, so setting the same melody again triggers
            // it again. LowBatteryWarning also raises BatteryLowMelodyPlayed before the property
            // notification.
            set
            {
                logger.Trace("{0}: SetMelody: {1}", FormatSide(), value);
                melody = value;
                if (melody == HearingInstrumentMelody.LowBatteryWarning)
                {
                    OnBatteryLowMelodyPlayed();
                }
                RaisePropertyChanged(() => Melody);
            }
        }

        /// <summary>
        /// Public so the battery-low timeout can be started without going through the Melody
        /// property.
        /// </summary>
        public void OnBatteryLowMelodyPlayed()
        {
            logger.Trace("{0}: Raising BatteryLowMelodyPlayed event", FormatSide());
            BatteryLowMelodyPlayed?.Invoke();
        }

        private const HearingInstrumentLed DefaultLed = HearingInstrumentLed.Idle;
        private HearingInstrumentLed led = DefaultLed;

        [JsonIgnore]
        public HearingInstrumentLed Led
        {
            get
            {
                return led;
            }

            // Notifies on each assignment; Reset restores Idle silently.
            set
            {
                logger.Trace("{0}: SetLed: {1}", FormatSide(), value);
                led = value;
                RaisePropertyChanged(() => Led);
            }
        }

        private bool isRFTEnabled = false;

        [JsonProperty]
        public bool IsRFTEnabled
        {
            get
            {
                return isRFTEnabled;
            }

            // Serialized flag; Reset clears it silently.
            internal set
            {
                logger.Trace("{0}: SetIsRFTEnabled: {1}", FormatSide(), value);
                isRFTEnabled = value;
                RaisePropertyChanged(() => IsRFTEnabled);
            }
        }

        private bool isRFUEnabled = false;

        [JsonProperty]
        public bool IsRFUEnabled
        {
            get
            {
                return isRFUEnabled;
            }

            // Serialized flag; Reset clears it silently.
            internal set
            {
                logger.Trace("{0}: SetIsRFUEnabled: {1}", FormatSide(), value);
                isRFUEnabled = value;
                RaisePropertyChanged(() => IsRFUEnabled);
            }
        }

        /// <summary>
        /// True while GetDeviceHistoryRecordAsync is running; its finally block resets it.
        /// </summary>
        private bool gettingDeviceHistoryRecord = false;

        [JsonIgnore]
        public bool GettingDeviceHistoryRecord
        {
            get
            {
                return gettingDeviceHistoryRecord;
            }

            internal set
            {
                logger.Trace("{0}: SetGettingDeviceHistoryRecord: {1}", FormatSide(), value);
                gettingDeviceHistoryRecord = value;
                RaisePropertyChanged(() => GettingDeviceHistoryRecord);
            }
        }

        /// <summary>
        /// Guard for ApplyRemoteFineTuningPackageAsync: it is set before the handler runs and
        /// cleared in finally, and a second call while it is true throws.
        /// </summary>
        private bool applyingRemoteFineTuningPackage = false;

        [JsonIgnore]
        public bool ApplyingRemoteFineTuningPackage
        {
            get
            {
                return applyingRemoteFineTuningPackage;
            }

            internal set
            {
                logger.Trace("{0}: SetApplyingRemoteFineTuningPackage: {1}", FormatSide(), value);
                applyingRemoteFineTuningPackage = value;
                RaisePropertyChanged(() => ApplyingRemoteFineTuningPackage);
            }
        }

        /// <summary>
        /// Set to Place.Default() by the side constructor and by Reset; a JSON-built instance takes
        /// it from the data.
        /// </summary>
        private Place lastKnownLocation;

        [JsonProperty]
        public Place LastKnownLocation
        {
            get
            {
                return lastKnownLocation;
            }

            set
            {
                logger.Trace("{0}: Set LastKnownLocation: {1}", FormatSide(), value);
                lastKnownLocation = value;
                RaisePropertyChanged(() => LastKnownLocation);
            }
        }

        private byte[] _receiverInEar = null;
        [JsonIgnore]
        public byte[] ReceiverInEar
        {
            get
            {
                return _receiverInEar;
            }

            // Arrays are compared by reference, so a new array with the same bytes still logs and
            // notifies. The log shows the bytes in hex via BitConverter.
            set
            {
                if (value != _receiverInEar)
                {
                    logger.Trace("{0}: Set ReceiverInEar: {1} ", FormatSide(),
                        value == null ? "null" : BitConverter.ToString(value));
                    _receiverInEar = value;
                    RaisePropertyChanged(() => ReceiverInEar);
                }
            }
        }

        private bool _isReceiverInEarSupported = false;
        [JsonProperty]
        public bool IsReceiverInEarSupported
        {
            get
            {
                return this._isReceiverInEarSupported;
            }

            set
            {
                // SetProperty from the base class stores the value; it is serialized, and Reset
                // clears the field without a notification.
                this.SetProperty(ref this._isReceiverInEarSupported, value);
            }
        }

        private ActiveVentState _activeVent = ActiveVentState.VentClosed;
        [JsonProperty]
        public ActiveVentState ActiveVent {
            get
            {
                return this._activeVent;
            }

            set
            {
                // The callback passed to SetProperty writes the new value to the trace log.
                this.SetProperty( ref this._activeVent, value, v => logger.Trace( "Set ActiveVent: {0}", v ) );
            }
        }

        private bool _hasActiveVent = false;
        [JsonProperty]
        public bool HasActiveVent {
            get
            {
                return this._hasActiveVent;
            }

            set
            {
                // Serialized flag; Reset clears the field without a notification.
                this.SetProperty(ref this._hasActiveVent, value);
            }
        }

        /// <summary>
        /// The amount of subscribers to the RSSIUpdated event.
        /// </summary>
        uint rssiSubscriberCount = 0;
        /// <summary>
        /// Kept equal to the length of the RSSIUpdated invocation list by the event accessors. Its
        /// setter raises RSSISubscriberCountChanged on every assignment, even when the count is
        /// unchanged.
        /// </summary>
        internal uint RSSISubscriberCount
        {
            get
            {
                return this.rssiSubscriberCount;
            }
            set
            {
                this.rssiSubscriberCount = value;
                this.OnRSSISubscriberCountChanged();
            }
        }

        /// <summary>
        /// This event is raised when the amount of subscribers is changed in either direction.
        /// </summary>
        internal event EventHandler RSSISubscriberCountChanged;

        /// <summary>
        /// Raised under SyncLock from the RSSIUpdated accessors, so its handlers run while that
        /// lock is held.
        /// </summary>
        void OnRSSISubscriberCountChanged()
        {
            this.RSSISubscriberCountChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the sixteen programs in ProgramIndex order with the current Side. Their list
        /// position must match the byte value of each index, because lookups index the list
        /// directly.
        /// </summary>
        private void InitialisePrograms()
        {
            allPrograms = new List<Program>()
            {
                new Program(Side, ProgramIndex.P1, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.P2, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.P3, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.P4, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.NotUsed, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.AutoPhone, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.StreamerA, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.StreamerB, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.StreamerC, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.IPhone, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.BTB, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.NotUsedA, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.NotUsedB, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.NotUsedC, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.NotUsedD, "", 0, ProgramCategory.NoDevice, ProgramInputMode.NoInputMode),
                new Program(Side, ProgramIndex.AutoPhone_BTB, "", 0, ProgramCategory.NoDevice,
                    ProgramInputMode.NoInputMode)
            };

            // We need to set the owner here as well for the "manual" constructor
            foreach (Program p in allPrograms)
            {
                // Programs built this way get their owner here; deserialized programs get it in
                // OnDeserialized instead.
                p.OwnerHI = this;
            }
        }

        /// <summary>
        /// A stored table of 11 programs is padded to 16 by appending the five later entries in
        /// index order, which keeps position and index aligned. Tables of any other size are left
        /// as they are, and SanityCheck rejects any count other than 16.
        /// </summary>
        private void InspectAndAdaptPrograms()
        {
            // HA 2.8.0 -> HA 2.9.0 upgrade
            if (allPrograms.Count == 11)
            {
                allPrograms.Add(new Program(Side, ProgramIndex.NotUsedA, "", 0, ProgramCategory.NoDevice,
                    ProgramInputMode.NoInputMode));
                allPrograms.Add(new Program(Side, ProgramIndex.NotUsedB, "", 0, ProgramCategory.NoDevice,
                    ProgramInputMode.NoInputMode));
                allPrograms.Add(new Program(Side, ProgramIndex.NotUsedC, "", 0, ProgramCategory.NoDevice,
                    ProgramInputMode.NoInputMode));
                allPrograms.Add(new Program(Side, ProgramIndex.NotUsedD, "", 0, ProgramCategory.NoDevice,
                    ProgramInputMode.NoInputMode));
                allPrograms.Add(new Program(Side, ProgramIndex.AutoPhone_BTB, "", 0, ProgramCategory.NoDevice,
                    ProgramInputMode.NoInputMode));
            }
        }

        /// <summary>
        /// Called from the side constructor and from OnDeserialized; calling it twice on the same
        /// programs would subscribe the handler twice.
        /// </summary>
        private void SetProgramPropertyChangedListeners()
        {
            foreach (Program program in allPrograms)
            {
                program.PropertyChanged += ProgramPropertyChanged;
            }
        }

        /// <summary>
        /// Guards the RSSIUpdated add and remove accessors, so the subscriber count and the average
        /// reset stay consistent with the invocation list.
        /// </summary>
        private readonly object SyncLock = new object();
        /// <summary>
        /// Backing delegate for the custom RSSIUpdated accessors below.
        /// </summary>
        private event EventHandler<RSSIUpdatedEventArgs> rssiUpdated;

        /// <summary>
        ///  Raised when the RSSI value has changed, rate limited to update at most every 0.5 sec.
        /// _RSSI value will be zero when no valid value is available. E.g. when the hearing instrument is not contactable_.
        /// </summary>
        public event EventHandler<RSSIUpdatedEventArgs> RSSIUpdated
        {
            // The first subscriber clears the average and, after it has been added, receives one
            // update with the current (usually default) reading. Example: with 0 subscribers,
            // adding one resets the average, sets the count to 1 and invokes the new handler.
            add
            {
                lock (SyncLock)
                {
                    bool reset = false;
                    if (rssiUpdated == null)
                    {
                        rssiMovingAverage.Reset();
                        reset = true;
                    }

                    rssiUpdated += value;
                    RSSISubscriberCount = (uint)rssiUpdated.GetInvocationList().Length;
                    logger.Trace("{0}: RSSISubscriberAdded Count: {1}", FormatSide(), RSSISubscriberCount);
                    if (reset)
                    {
                        OnRSSIUpdated(RSSI);
                    }
                }
            }
            // The count is taken from the remaining invocation list, or 0 when it is empty;
            // removing the last handler clears the average, so a later first subscriber starts
            // fresh.
            remove
            {
                lock (SyncLock)
                {
                    rssiUpdated -= value;
                    RSSISubscriberCount = (uint)(rssiUpdated?.GetInvocationList()?.Length ?? 0);
                    logger.Trace("{0}: RSSISubscriberRemoved Count: {1}", FormatSide(), RSSISubscriberCount);
                    if (rssiUpdated == null)
                    {
                        rssiMovingAverage.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the delegate once via the null-conditional call and runs outside SyncLock unless
        /// it is called from the add accessor.
        /// </summary>
        private void OnRSSIUpdated(RSSIInfo rssiInfo)
        {
            rssiUpdated?.Invoke(this, new RSSIUpdatedEventArgs(rssiInfo));
        }

        public event GetAllGainDataArrayAsync OnGetAllGainDataArrayAsync
        {
            // The functionality lives in GetAllGainDataArrayAsync below, which talks to the
            // platform binding directly.
            add { }    // This has been retired in favour of using the Hearing Instrument SDK via the daemon
            remove { } // This has been retired in favour of using the Hearing Instrument SDK via the daemon
        }

        /// <summary>
        /// Reads every gain through the GNAllGainData handle. It returns null when there is no
        /// binding, no platform or no handle.
        /// </summary>
        public async Task<byte[]> GetAllGainDataArrayAsync()
        {
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            IHIPlatformBinding platformBinding = connectionManager.GetHIPlatformBindingForHI(this);

            if (platformBinding != null && platformBinding.HIPlatform != null)
            {
                GNAllGainData allGains = await platformBinding.HIPlatform.Get<GNAllGainData>();
                if (allGains != null)
                {
                    return await allGains.Read();
                }
            }

            return null;
        }

        public event GetADLInfoAsync OnGetADLInfoAsync
        {
            add { }    // This has been retired in favour of using the Hearing Instrument SDK via the daemon
            remove { } // This has been retired in favour of using the Hearing Instrument SDK via the daemon
        }
        public async Task<ADLInfo> GetADLInfoAsync()
        {
            // Unlike the other readers it never returns null: without a binding or handle the
            // default ADLInfo comes back, with data and timestamp filled only when the handle was
            // found.
            ADLInfo adlInfo = ADLInfo.Default();

            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            IHIPlatformBinding platformBinding = connectionManager.GetHIPlatformBindingForHI(this);

            if (platformBinding != null && platformBinding.HIPlatform != null) {
                GNReadADL fittingLogHandle = await platformBinding.HIPlatform.Get<GNReadADL>();
                if (fittingLogHandle != null) {
                    adlInfo.ADLData = await fittingLogHandle.Read();
                    adlInfo.Timestamp = fittingLogHandle.Timestamp;
                }
            }
            return adlInfo;
        }

        public event GetChallengeResponseAsync OnGetChallengeResponseAsync
        {
            add { } // This has been retired in favour of using the Hearing Instrument SDK via the daemon
            remove
            {
            }
        }

        /// <summary>
        /// Sends a challenge through the GNCloudLogin handle and returns its reply. A null
        /// challenge throws before any lookup; a missing binding or handle yields null.
        /// </summary>
        public async Task<byte[]> GetChallengeResponseAsync(byte[] challenge)
        {
            if (challenge == null)
            {
                throw new ArgumentNullException("challenge");
            }

            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            IHIPlatformBinding platformBinding = connectionManager.GetHIPlatformBindingForHI(this);

            if (platformBinding != null && platformBinding.HIPlatform != null)
            {
                GNCloudLogin cloudLoginHandle = await platformBinding.HIPlatform.Get<GNCloudLogin>();
                if (cloudLoginHandle != null)
                {
                    return await cloudLoginHandle.Challenge(challenge);
                }
            }

            return null;
        }

        public event GetDeviceHistoryRecordAsync OnGetDeviceHistoryRecordAsync
        {
            add { } // This has been retired in favour of using the Hearing Instrument SDK via the daemon
            remove{ }// This has been retired in favour of using the Hearing Instrument SDK via the daemon
        }
        /// <summary>
        /// The null check throws before the busy flag is set. The flag is then true for the whole
        /// lookup and read and is cleared in finally, including when a result is returned or an
        /// exception escapes.
        /// </summary>
        public async Task<byte[]> GetDeviceHistoryRecordAsync(byte[] challenge)
        {
            if (challenge == null)
            {
                throw new ArgumentNullException("challenge");
            }

            try
            {
                GettingDeviceHistoryRecord = true;

                IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
                IHIPlatformBinding platformBinding = connectionManager.GetHIPlatformBindingForHI(this);

                if (platformBinding != null && platformBinding.HIPlatform != null)
                {
                    GNDHR dhrHandle = await platformBinding.HIPlatform.Get<GNDHR>();
                    if (dhrHandle != null)
                    {
                        return await dhrHandle.GetDHR(challenge);
                    }
                }
            }
            finally
            {
                GettingDeviceHistoryRecord = false;
            }
            return null;
        }

        /// <summary>
        /// Unlike the retired events above, this one is live: ApplyRemoteFineTuningPackageAsync
        /// does the work through its handler and does nothing when none is subscribed.
        /// </summary>
        public event ApplyRemoteFineTuningPackageAsync OnApplyRemoteFineTuningPackageAsync;
        public async Task ApplyRemoteFineTuningPackageAsync(RemoteFineTuningPackageData remoteFineTuningPackageData, IProgress<double> progressObserver = null, CancellationToken? token = null)
        {
            // Both base64 strings are decoded before the compatibility check, so a decoding error
            // surfaces first.
            byte[] rftInitialAuthenticationPackage = ConversionHelpers.GetBytesFromBase64EncodedString(remoteFineTuningPackageData.RFTInitialAuthenticationPackage);
            byte[] encryptedFittingBlock = ConversionHelpers.GetBytesFromBase64EncodedString(remoteFineTuningPackageData.PayLoadContent);

            // Compatibility is checked only when FDIVersion is present, and a failed check throws
            // InvalidOperationException. Without it the package is applied after a warning.
            if (remoteFineTuningPackageData.FDIVersion != null)
            {
                bool rftIsCompatible = RftPackageChecker.CanApplyRft(this, remoteFineTuningPackageData);
                if (rftIsCompatible == false)
                {
                    throw new InvalidOperationException("RFT Major version is different");
                }
                logger.Trace("RFT is verified OK.");
            }
            else
            {
                logger.Warn("Can't verify FDI version because FDI is null on the RemoteFineTuningPackageData.");
            }

            await this.ApplyRemoteFineTuningPackageAsync(rftInitialAuthenticationPackage, encryptedFittingBlock, progressObserver, token);
        }

        /// <param name="rftInitialAuthenticationPackage">The RFT initial authentication package.</param>
        /// <param name="encryptedFittingBlock">The encrypted fitting block.</param>
        /// <param name="progressObserver">An <see cref="IProgress{T}"/> notified of progress from 0.0 to 1.0.</param>
        /// <param name="token">An optional <see cref="CancellationToken"/> used to abort the apply operation.</param>
        [Obsolete("Use ApplyRemoteFineTuningPackageAsync(RemoteFineTuningPackageData remoteFineTuningPackageData, IProgress<double> progressObserver = null, CancellationToken? token = null) instead.")]
        public async Task ApplyRemoteFineTuningPackageAsync(byte[] rftInitialAuthenticationPackage, byte[] encryptedFittingBlock, IProgress<double> progressObserver = null, CancellationToken? token = null)
        {
            // Validation order: null authentication package, null fitting block, then a package
            // already being applied. Each of them throws before the busy flag is touched.
            if (rftInitialAuthenticationPackage == null)
            {
                throw new ArgumentNullException(nameof(rftInitialAuthenticationPackage));
            }

            if (encryptedFittingBlock == null)
            {
                throw new ArgumentNullException(nameof(encryptedFittingBlock));
            }

            if (this.ApplyingRemoteFineTuningPackage)
            {
                throw new InvalidStateException("Remote finetuning packages must be applied one at a time");
            }

            // With no handler subscribed the method returns without doing anything and without
            // signalling it.
            if (this.OnApplyRemoteFineTuningPackageAsync != null)
            {
                this.ApplyingRemoteFineTuningPackage = true;

                try
                {
                    await this.OnApplyRemoteFineTuningPackageAsync(rftInitialAuthenticationPackage, encryptedFittingBlock, progressObserver, token);
                }
                catch (Exception e)
                {
                    // The exception is logged with the side and rethrown unchanged; the finally
                    // block still clears the busy flag.
                    logger.Warn(e, "{0} ApplyRemoteFineTuningPackageAsync exception", FormatSide());
                    throw;
                }
                finally
                {
                    this.ApplyingRemoteFineTuningPackage = false;
                }
            }
        }
        #region ------- public methods exposed to the plugin system ------
        /// <summary>
        ///  Create a snapshot of the current hearing instrument setting programChange, mic vol, dev vol, Gains HGs Sounds/enhancers.
        /// Telecoil volume is not recorded.
        /// </summary>
        /// <returns>The snapshot.</returns>
        public HearingInstrumentSnapshot CreateSnapshot(SnapshotContents settingMask = SnapshotContents.All)
        {
            // Every value is captured whatever the mask says; the mask is stored and consulted
            // later by ApplySnapshot. MicrophoneVolume and DeviceVolume are taken through their
            // getters, so a muted volume carries the last unmuted level.
            HearingInstrumentSnapshot snapshot = new HearingInstrumentSnapshot();
            snapshot.ContentsFlag = settingMask;
            snapshot.ProgramIndex = this.SelectedProgramIndex;
            snapshot.MicrophoneVolume = this.MicrophoneVolume;
            snapshot.DeviceVolume = this.DeviceVolume;
            var selectedProgram = this.GetSelectedProgram();
            // For each sound-enhancer and tinnitus-manager feature name, the selected program's
            // current value name is recorded; empty or null names are left out of the map.
            foreach (var featurename in AdvancedFeaturesGlobals.FeatureNamesHighLevelSoundEnhancer.Concat(AdvancedFeaturesGlobals.FeatureNamesTinnitusManager))
            {
                var secondaryvaluename = selectedProgram.GetCurrentFeatureValueNameForFeatureWithName(featurename);
                if (!String.IsNullOrEmpty(secondaryvaluename))
                {
                    snapshot.FeatureToFeatureValue.Add(featurename, secondaryvaluename);
                }
            }

            // The GainInfo getter returns a clone or the fitted defaults, so the snapshot never
            // shares the live gain object.
            snapshot.GainInfo = this.GainInfo;
            logger.Trace("Created snapshot {0}",
                new LogArgumentDeferred(() => JsonConvert.SerializeObject(snapshot, Formatting.Indented)));
            return snapshot;
        }

        public async Task ApplySnapshot(HearingInstrumentSnapshot snapshot)
        {
            logger.Trace("Applying snapshot {0}",
                new LogArgumentDeferred(() => JsonConvert.SerializeObject(snapshot, Formatting.Indented)));

            // The program change is applied and awaited first, because the volume and gain setters
            // store into whichever program is selected.
            await ApplyProgramChange(snapshot);

            // The remaining steps run between BeginUpdating and EndUpdating, with EndUpdating in
            // finally so it runs even if a step throws.
            Common.NotifyPropertyChangedBase.BeginUpdating();
            try
            {
                await ApplyMicrophoneVolume(snapshot);
                await ApplyDeviceVolume(snapshot);
                await ApplyGains(snapshot);
                await ApplyStandardFeatures(snapshot);
            }
            finally
            {
                Common.NotifyPropertyChangedBase.EndUpdating();
            }
        }

        internal async Task ApplyProgramChange(HearingInstrumentSnapshot snapshot)
        {
            // Runs only when the mask includes Program and the index actually differs.
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.Program)
                && this.SelectedProgramIndex != snapshot.ProgramIndex)
            {
                logger.Trace("Applying program change {0}", snapshot.ProgramIndex);
                var tcs = new TaskCompletionSource<bool>();
                // The completion handler is subscribed before the index is assigned, because in
                // demo mode the setter raises ProgramChangeCompleted synchronously and a later
                // subscription would miss it.
                ProgramChangeCompleted cpd = () => tcs.SetResult(true);
                this.ProgramChangeCompleted += cpd;

                this.SelectedProgramIndex = snapshot.ProgramIndex;
                // The setter silently ignores unavailable programs; an unchanged index means the
                // change was refused, so the handler is removed and the method returns.
                if (this.SelectedProgramIndex != snapshot.ProgramIndex)
                {
                    this.ProgramChangeCompleted -= cpd;
                    logger.Trace("Skipped program change {0} (program is not available)", snapshot.ProgramIndex);
                    return;
                }

                // There is no timeout: this await completes only when ProgramChangeCompleted is
                // raised.
                await tcs.Task;
                this.ProgramChangeCompleted -= cpd;
                logger.Trace("Applied program change {0}", snapshot.ProgramIndex);
            }
        }

        private Task ApplyMicrophoneVolume(HearingInstrumentSnapshot snapshot)
        {
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.MicrophoneVolume))
            {
                logger.Trace("Applying microphone volume {0}", snapshot.MicrophoneVolume);
                // Goes through the MicrophoneVolume setter, which also stores the value in the
                // newly selected program.
                this.MicrophoneVolume = snapshot.MicrophoneVolume;
            }
            else
            {
                logger.Trace("Skipping microphone volume");
            }
            return Task.FromResult<object>(null);
        }

        private Task ApplyDeviceVolume(HearingInstrumentSnapshot snapshot)
        {
            // Applied only when the mask includes DeviceVolume and the selected program has a
            // connected device. Going through the setter lets TSG mirroring to the other side
            // happen.
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.DeviceVolume)
                && this.HasDevice && this.IsDeviceConnected)
            {
                logger.Trace("Applying device volume {0}", snapshot.DeviceVolume);
                this.DeviceVolume = snapshot.DeviceVolume;
            }
            else
            {
                logger.Trace("Skipping device volume HasDevice={0} IsDeviceConnected={1}",
                    this.HasDevice,
                    this.IsDeviceConnected);
            }
            return Task.FromResult<object>(null);
        }

        private Task ApplyGains(HearingInstrumentSnapshot snapshot)
        {
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.BassMiddleTreble) || snapshot.ContentsFlag.HasFlag(SnapshotContents.GainHandles))
            {
                // Starts from a clone of the current gains and overlays the snapshot's values, so
                // fields the snapshot does not cover keep their current values.
                var gainInfo = this.GainInfo;
                if (snapshot.ContentsFlag.HasFlag(SnapshotContents.BassMiddleTreble))
                {
                    logger.Trace("Setting B/M/T {0}/{1}/{2}", snapshot.GainInfo.Bass, snapshot.GainInfo.Middle,
                        snapshot.GainInfo.Treble);
                    gainInfo.Bass = snapshot.GainInfo.Bass;
                    gainInfo.Treble = snapshot.GainInfo.Treble;
                    // Middle and the crossover selectors are copied only when both the current and
                    // the snapshot gains support them; bass and treble are copied unconditionally
                    // under this flag.
                    if (gainInfo.MiddleSupported && snapshot.GainInfo.MiddleSupported)
                    {
                        gainInfo.Middle = snapshot.GainInfo.Middle;
                    }

                    if (gainInfo.CrossoverFrequencySelectorsSupported
                        && snapshot.GainInfo.CrossoverFrequencySelectorsSupported)
                    {
                        logger.Trace("Cross over frequencies {0}/{1}",
                            snapshot.GainInfo.CrossoverFrequencyLowSelector,
                            snapshot.GainInfo.CrossoverFrequencyHighSelector);
                        gainInfo.CrossoverFrequencyLowSelector = snapshot.GainInfo.CrossoverFrequencyLowSelector;
                        gainInfo.CrossoverFrequencyHighSelector = snapshot.GainInfo.CrossoverFrequencyHighSelector;
                    }
                }

                if (snapshot.ContentsFlag.HasFlag(SnapshotContents.GainHandles) && gainInfo.GainHandlesSupported
                    && snapshot.GainInfo.GainHandlesSupported)
                {
                    logger.Trace("Settings handles");
                    // Handles are copied by position up to the current handle count. Example: 3
                    // current handles and 5 in the snapshot copies the first 3 and ignores the
                    // rest.
                    int count = 0;
                    int gainHandleScount = gainInfo.GainHandles.Count;
                    foreach (var gainHandle in snapshot.GainInfo.GainHandles)
                    {
                        if (gainHandleScount > count)
                        {
                            gainInfo.SetGainHandle(count++, gainHandle);
                        }
                    }
                }

                logger.Trace("Writing gain info {0}", gainInfo);
                // Applied without a melody. During an ongoing Satisfy the GainInfo setter may
                // still drop the value.
                this.SetGainInfo(gainInfo, false);
            }

            return Task.FromResult<object>(null);
        }

        private Task ApplyStandardFeatures(HearingInstrumentSnapshot snapshot)
        {
            // The list of names starts empty and grows with the sound-enhancer names and/or the
            // high-level tinnitus-manager names, depending on the mask.
            var standardFeatures = new string[] { };
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.StandardFeatures))
            {
                standardFeatures = standardFeatures.Concat(AdvancedFeaturesGlobals.FeatureNamesHighLevelSoundEnhancer)
                    .ToArray();
            }

            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.TSGFeature))
            {
                standardFeatures = standardFeatures.Concat(AdvancedFeaturesGlobals.FeatureNamesHighLevelTinnitusManager)
                    .ToArray();
            }

            logger.Trace("Applying these standard features {0}",
                new LogArgumentDeferred(() => standardFeatures.Aggregate((i, j) => i + "," + j)));
            IProgram selectedProgram = this.GetSelectedProgram();
            foreach (string stdFeatureName in standardFeatures)
            {
                string secondaryvaluename;
                // A feature is changed only when the snapshot recorded a value and the selected
                // program has a descriptor for it; the false argument is passed through to the
                // program's setter.
                if (snapshot.FeatureToFeatureValue.TryGetValue(stdFeatureName, out secondaryvaluename))
                {
                    // only switch if it exists in the current program's view onto the backend (i.e. p1 might have our tinnitus manager but streameA not).
                    if (selectedProgram.GetFeatureDescriptorForFeatureWithName(stdFeatureName) != null)
                    {
                        logger.Trace("Applying standard feature {0} - {1}", stdFeatureName, secondaryvaluename);
                        selectedProgram.SetCurrentFeatureValueForFeatureWithName(stdFeatureName, secondaryvaluename, false);
                    }
                    else
                    {
                        logger.Trace("Skipping standard feature {0} - {1}", stdFeatureName, secondaryvaluename);
                    }
                }
                else
                {
                    logger.Trace("No recording of standard feature {0}", stdFeatureName);
                }
            }

            return Task.FromResult<object>(null);
        }

        /// <summary>
        ///  Write the specified data to the self-fitting storage. The data cannot be larger than 16 bytes, and is written along with the offset.
        ///  When this is done the FittingChanged event is triggered with StorageDataChanged
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="offset">Offset into the self-fitting storeage.</param>
        public async Task SetStorageData(byte[] data, int offset = 0)
        {
            // With a platform binding the bytes go to the GNSelfFittingStorage handle at the
            // offset. Without one they are kept by the persistence manager instead. The summary's
            // size limit is not checked here, so callers must keep to it.
            logger.Trace("Setting storage offset {0}, data={1}", offset,
                new LogArgumentDeferred(() => BitConverter.ToString(data)));
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            var hiplatformbinding = connectionManager.GetHIPlatformBindingForHI(this);
            if (hiplatformbinding != null)
            {
                var storageHandle = await hiplatformbinding.HIPlatform.Get<GNSelfFittingStorage>();
                await storageHandle.SetStorage(offset, data);
            }
            else
            {
                Persistence.IPersistenceManager persistenceManager = await Singleton.Get<Persistence.IPersistenceManager>();
                persistenceManager.SetInstrumentStorage(this, offset, data);
            }
        }

        /// <summary>
        ///  Read the stored self-fitting data at the specified offset
        /// </summary>
        /// <returns>The storage data array.</returns>
        /// <param name="offset">Offset into the self-fitting storage.</param>
        public async Task<byte[]> GetStorageData(int offset = 0)
        {
            // Mirrors SetStorageData: the handle is read when a binding exists, otherwise the
            // locally persisted bytes are returned, so both paths give the same view of the
            // storage.
            byte[] data;
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            var hiplatformbinding = connectionManager.GetHIPlatformBindingForHI(this);
            if (hiplatformbinding != null)
            {
                var storageHandle = await hiplatformbinding.HIPlatform.Get<GNSelfFittingStorage>();
                data = await storageHandle.GetStorage(offset);
            }
            else
            {
                Persistence.IPersistenceManager persistenceManager = await Singleton.Get<Persistence.IPersistenceManager>();
                data = persistenceManager.GetInstrumentStorage(this, offset);
            }

            logger.Trace("Getting storage offset {0}, data={1}", offset,
                new LogArgumentDeferred(() => BitConverter.ToString(data)));
            return data;
        }

        /// <summary>
        ///  Set the self-fitting control state (xData) where eg. idle/abort/confirm is awaited from the fitting (self-fitting-state value 0)
        /// </summary>
        /// <param name="state">new state of self-fitting</param>
        public async Task SetSelfFittingState(HearingInstrumentSelfFittingState state)
        {
            // The enum is sent as a byte. Without a binding nothing is sent, but the trace line is
            // still written.
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            var hiplatformbinding = connectionManager.GetHIPlatformBindingForHI(this);
            if (hiplatformbinding != null)
            {
                var selffittingstate = await hiplatformbinding.HIPlatform.Get<GNSelfFittingState>();

                await selffittingstate.SetSelfFittingState((byte) state);
            }

            logger.Trace($"Self fitting state set: {state}");
        }

        /// <summary>
        /// Factory Reset id bytes are inverted according to documentation
        /// </summary>
        /// <returns></returns>
        public async Task StartFactoryReset()
        {
            // Fixed four-byte key combined with the instrument id.
            byte[] smallcaps = {0x58, 0x4D, 0x45, 0x4E};

            // Each of the first four HIID bytes is XORed with the matching key byte to build the
            // command. HIID must hold at least four bytes or an IndexOutOfRangeException is
            // thrown; each Info access clones the info.
            byte[] factoryRestartCommmand = {
                (byte) (this.Info.HIID[0x0] ^ smallcaps[0]),
                (byte) (this.Info.HIID[0x1] ^ smallcaps[1]),
                (byte) (this.Info.HIID[0x2] ^ smallcaps[2]),
                (byte) (this.Info.HIID[0x3] ^ smallcaps[3])
            };

            await this.StartFactoryReset(factoryRestartCommmand);
        }

        /// <summary>
        /// Sends the command through the GNFactoryReset handle. Without a binding nothing is sent,
        /// yet "Factory reset started" is still logged.
        /// </summary>
        async Task StartFactoryReset(byte[] factoryRestartCommmand)
        {
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            var hiplatformbinding = connectionManager.GetHIPlatformBindingForHI(this);
            if (hiplatformbinding != null)
            {
                var factoryreset = await hiplatformbinding.HIPlatform.Get<GNFactoryReset>();
                await factoryreset.InitiateFactoryReset(factoryRestartCommmand);
            }

            logger.Trace("Factory reset started");
        }

        public async Task ReadSupportedFeatures()
        {
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            var hiplatformbinding = connectionManager.GetHIPlatformBindingForHI(this);
            if (hiplatformbinding != null)
            {
                var featureSupport = await hiplatformbinding.HIPlatform.Get<GNFeatureSupport>();
                if (featureSupport != null)
                {
                    // The list is replaced before decoding, so earlier results are dropped even if
                    // the read then fails.
                    this.SupportedHIFeatures = new List<SupportedFeatures>();
                    int featureEncoded = await featureSupport.GetSupportedFeatures();
                    // Bit i maps to SupportedFeatures value i for i below the number of enum
                    // names, which assumes the enum values run 0, 1, 2 and so on. Example: an
                    // encoded 0b101 adds features 0 and 2.
                    for (int i = 0; i < Enum.GetNames(typeof(SupportedFeatures)).Count(); i++)
                    {
                        if ((featureEncoded & (1 << i)) != 0)
                        {
                            var feature = (SupportedFeatures) i;
                            logger.Trace($"The feature \"{feature}\" is supported on {side} side.");
                            this.SupportedHIFeatures.Add(feature);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the in-memory LastFittedId to the instrument; nothing is sent without a binding
        /// or handle.
        /// </summary>
        public async Task PersistLastFittedID()
        {
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            var hiplatformbinding = connectionManager.GetHIPlatformBindingForHI(this);
            if (hiplatformbinding != null)
            {
                var lastFittedId = await hiplatformbinding.HIPlatform.Get<GNLastFittedID>();
                if (lastFittedId != null)
                {
                    await lastFittedId.SetLastFittedID(this.LastFittedId);
                }
            }
        }

        /// <summary>
        /// Reads all gain data and writes the same bytes straight back through the same handle.
        /// </summary>
        public async Task PersistGains()
        {
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            var hiplatformbinding = connectionManager.GetHIPlatformBindingForHI(this);
            if (hiplatformbinding != null)
            {
                var allGains = await hiplatformbinding.HIPlatform.Get<GNAllGainData>();
                if (allGains != null)
                {
                    await allGains.Read();
                    Byte[] allGainsData = allGains.Data;
                    await allGains.Write(allGainsData);
                }
            }
        }

        /// <summary>
        /// Same read-then-write-back pattern as PersistGains, applied to the standard features
        /// block.
        /// </summary>
        public async Task PersistFeatures()
        {
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            var hiplatformbinding = connectionManager.GetHIPlatformBindingForHI(this);
            if (hiplatformbinding != null)
            {
                var allStdFeatures = await hiplatformbinding.HIPlatform.Get<GNAllStdFeatures>();
                if (allStdFeatures != null)
                {
                    await allStdFeatures.Read();
                    Byte[] allStdFeaturesData = allStdFeatures.Data;
                    await allStdFeatures.Write(allStdFeaturesData);
                }
            }
        }

        /// <summary>
        /// Sends the name through the GNDeviceName handle; "Device Name Set" is logged only when
        /// the handle exists.
        /// </summary>
        public async Task SetDeviceName(String deviceName)
        {
            logger.Trace("SetDeviceName " + deviceName);
            IConnectionManager connectionManager = await Singleton.Get<IConnectionManager>();
            var hiplatformbinding = connectionManager.GetHIPlatformBindingForHI(this);
            if (hiplatformbinding != null)
            {
                var deviceNameProperty = await hiplatformbinding.HIPlatform.Get<GNDeviceName>();
                if (deviceNameProperty != null)
                {
                    await deviceNameProperty.SetDeviceName(deviceName);
                    logger.Trace("Device Name Set");
                }
            }
        }

        public async Task<IInsituApplication> StartInsituAsync()
        {
            // Hands this instrument and the connection manager to InsituApplication.Start and
            // returns what it starts.
            return await InsituApplication.Start(this, await Singleton.Get<IConnectionManager>());
        }
        #endregion

        #region demo mode isolation methods

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetState(HearingInstrumentState stateParam)
        {
            // Demo-mode setters are no-ops for real instruments. This one goes through the State
            // setter, so its transition side effects also apply in demo.
            if (this.IsInDemoMode())
            {
                this.State = stateParam;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetConnectingProgress(double progress)
        {
            if (this.IsInDemoMode())
            {
                // Routed through the ConnectingProgress setter, so clamping, the no-decrease rule
                // and the ConnectionProgressChanged event all apply.
                this.ConnectingProgress = progress;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetBatteryLevel(byte batteryLevelParam)
        {
            if (this.IsInDemoMode())
            {
                this.BatteryLevel = batteryLevelParam;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetBatteryChargerState(HIBatteryChargingState batteryChargerStateParam)
        {
            if (this.IsInDemoMode())
            {
                this.BatteryChargingState = batteryChargerStateParam;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetIsDeviceConnected(bool isDeviceConnectedParam)
        {
            if (this.IsInDemoMode())
            {
                this.IsDeviceConnected = isDeviceConnectedParam;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetMixInState(HIMixInState mixInStateParam)
        {
            if (this.IsInDemoMode())
            {
                this.MixInState = mixInStateParam;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetIsRemoteControlPaired(bool isRemoteControlPairedParam)
        {
            if (this.IsInDemoMode())
            {
                this.IsRemoteControlPaired = isRemoteControlPairedParam;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetIsBTBPaired(bool isBTBPairedParam)
        {
            if (this.IsInDemoMode())
            {
                this.IsBTBPaired = isBTBPairedParam;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetRechargeableStatus(bool isRechargeableParam)
        {
            if (this.IsInDemoMode())
            {
                // Info returns a copy, so the copy is edited and assigned back; the setter clones
                // it again and notifies. The two device-name strings are used as they stand.
                HearingInstrumentInfo info = this.Info;
                info.DeviceName = isRechargeableParam ? "RS.D1.Top.BeBTE45DWHO.0.0" : "RS.P6.Top.BeBTE13DWHO.0.0";
                this.Info = info;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetSatisfyActivated(bool satisfyActivatedParam)
        {
            if (this.IsInDemoMode())
            {
                this.SatisfyActivated = satisfyActivatedParam;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetSatisfyProgress(ushort satisfyProgressParam)
        {
            if (this.IsInDemoMode())
            {
                this.SatisfyProgress = satisfyProgressParam;
            }
        }

        /// <summary>
        ///  Demo mode method
        /// </summary>
        public void SetGainInfoEnabled(bool gainInfoEnabledParam)
        {
            if (this.IsInDemoMode())
            {
                this.GainInfoEnabled = gainInfoEnabledParam;
            }
        }

        /// <summary>
        /// Demo mode method (raises PropertyChanged for AvailablePrograms)
        /// </summary>
        public void RaiseAvailableProgramsPropertyChanged()
        {
            if (this.IsInDemoMode())
            {
                // Lets demo code refresh views after changing program availability directly, since
                // ProgramPropertyChanged does that automatically only for BTB.
                this.RaisePropertyChanged(() => this.AvailablePrograms);
            }
        }

        /// <summary>
        /// Demo mode method
        /// </summary>
        public void SetReceiverInEarState(byte[] receiverInEarState)
        {
            if (this.IsInDemoMode())
            {
                // Goes through the ReceiverInEar setter, which notifies only when a different
                // array reference is passed.
                this.ReceiverInEar = receiverInEarState;
            }
        }
        #endregion

        /// <summary>
        /// Blocks on the singleton lookup with Wait because constructors cannot await; a faulted
        /// lookup surfaces as an AggregateException from Wait.
        /// </summary>
        private void InitializeTracer()
        {
            var task = Singleton.Get<ITracer>();
            task.Wait();
            this._tracer = task.Result;
        }

        /// <summary>
        /// The Side setter also marks the side as determined. Side is set before InitialisePrograms
        /// because each Program is constructed with it, and listeners are attached last, after the
        /// table exists.
        /// </summary>
        public HearingInstrument(HearingInstrumentSide side)
        {
            InitializeTracer();
            logger.Trace("HearingInstrument Constructor Side: {0}", side);
            this.sideDetermined = true;
            this.Side = side;

            lastKnownLocation = Place.Default();

            InitialisePrograms();
            SetProgramPropertyChangedListeners();
        }

        /// <summary>
        /// Creates only the tracer; the program table, side and location must come from the JSON,
        /// and OnDeserialized finishes the setup.
        /// </summary>
        [JsonConstructor]
        public HearingInstrument()
        {
            logger.Trace("HearingInstrument JsonConstructor");
            InitializeTracer();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext streamingContext)
        {
            // The table is padded first, so the owner loop below also covers programs added by the
            // padding.
            InspectAndAdaptPrograms();

            foreach (Program program in allPrograms)
            {
                program.OwnerHI = this;
            }

            //Initializes the internal states
            foreach (var program in this.StdFeaturesPrograms)
            {
                ((Program) program).InitialiseFeatureDescriptors();
            }

            SetProgramPropertyChangedListeners();
        }

        /// <summary>
        /// Insures that the runtime properties is on a state we will accept
        /// </summary>
        /// <returns></returns>
        public bool SanityCheck()
        {
            // Checks in this order: a UUID is present, the info is valid, there are exactly 16
            // valid programs, at least one is fitted and one is available, both default volumes
            // are non-zero and unmuted, and the Satisfy progress is at most 32767. The first
            // failure returns false.
            if (string.IsNullOrEmpty(UUID))
            {
                return false;
            }

            if (!info.SanityCheck())
            {
                return false;
            }

            // minimum v1.7 programs
            if (allPrograms == null || allPrograms.Count != 16)
            {
                return false;
            }

            foreach (Program p in allPrograms)
            {
                if (!p.SanityCheck())
                {
                    return false;
                }
            }

            if (FittedPrograms.Count == 0 || AvailablePrograms.Count == 0)
            {
                return false;
            }

            if (defaultMicrophoneVolume.CurrentVolume == 0 || defaultMicrophoneVolume.Muted ||
                defaultDeviceVolume.CurrentVolume == 0 || defaultDeviceVolume.Muted)
            {
                return false;
            }

            if (satisfyProgress > DefaultSatisfyProgress)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Demo mode is keyed only on the UUID, so it changes whenever UUID is set or Reset clears
        /// it.
        /// </summary>
        internal bool IsInDemoMode()
        {
            // Should be <12345678-1234-1234-1234-000000000000> or <12345678-1234-1234-1234-111111111111>
            return (UUID == "12345678-1234-1234-1234-000000000000" || UUID == "12345678-1234-1234-1234-111111111111");
        }

        /// <summary>
        /// Only BTB program changes to IsFitted or IsAvailable re-announce the filtered lists;
        /// changes to other programs do not refresh FittedPrograms, FittedAutoPrograms or
        /// AvailablePrograms here.
        /// </summary>
        private void ProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IProgram program = sender as IProgram;
            if (e.PropertyName == Common.PropertyUtility.GetPropertyName(() => program.IsFitted))
            {
                if (program.Index == ProgramIndex.BTB)
                {
                    RaisePropertyChanged(() => FittedPrograms);
                    RaisePropertyChanged(() => FittedAutoPrograms);
                }
            }
            else if (e.PropertyName == Common.PropertyUtility.GetPropertyName(() => program.IsAvailable))
            {
                if (program.Index == ProgramIndex.BTB)
                {
                    RaisePropertyChanged(() => AvailablePrograms);
                }
            }
        }

        /// <summary>
        /// Fields are restored to their defaults directly, without notifications. Exceptions are
        /// ReceiverInEar and ActiveVent, which go through their setters, and one State notification
        /// at the end. Side, FittingData, the charger and maintenance flags, SupportedHIFeatures
        /// and connectingProgress are left untouched.
        /// </summary>
        internal void Reset()
        {
            logger.Trace("{0}: Reset", FormatSide());

            // The UUID setter calls Reset before storing the new value, so clearing it here does
            // not lose the incoming UUID.
            uuid = DefaultUUID;
            isSeeded = false;

            // make sure property changed is raised
            bool tmpRaisePropertyChanged = (state != HearingInstrumentState.NotUsed);

            state = HearingInstrumentState.NotUsed;

            info = HearingInstrumentInfo.Default();
            batteryLevel = DefaultBatteryLevel;
            batteryChargingState = DefaultBatteryChargingState;
            bondState = DefaultLLBondState;
            availableProgramsVersion = DefaultAvailableProgramsVersion;
            lastFittedId = DefaultLastFittedId;
            selectedProgramIndex = DefaultSelectedProgramIndex;
            defaultMicrophoneVolume = Volume.Default();
            defaultDeviceVolume = Volume.Default();
            microphoneVolume = Volume.Default();
            deviceVolume = Volume.Default();
            isDeviceConnected = false;
            mixInState = DefaultMixInState;
            isStreamingAudio = DefaultIsStreamingAudio;
            isRemoteControlPaired = false;
            isBTBPaired = false;

            satisfyActivated = DefaultSatisfyActivated;
            satisfyProgress = DefaultSatisfyProgress;

            gainInfoEnabled = DefaultGainInfoEnabled;
            gainInfo = null;

            melody = DefaultMelody;
            led = DefaultLed;

            isRFTEnabled = false;
            isRFUEnabled = false;

            lastKnownLocation = Place.Default();

            rssiMovingAverage.Reset();

            _ongoingProgramChange = false;
            suppressGainInfoMelody = false;
            OngoingGainInfoAlignment = false;

            RaisingDependentProperties = false;
            gettingDeviceHistoryRecord = false;
            applyingRemoteFineTuningPackage = false;

            _isReceiverInEarSupported = false;
            ReceiverInEar = null;

            _hasActiveVent = false;
            ActiveVent = ActiveVentState.VentClosed;

            // Each program resets its own data, but the table keeps its sixteen entries and their
            // listeners.
            foreach (Program p in allPrograms)
            {
                p.Reset();
            }

            if (tmpRaisePropertyChanged)
            {
                RaisePropertyChanged(() => State);
            }
        }

        /// <summary>
        ///  Get a program instance (the backing data structure) for the given index
        /// </summary>
        public IProgram GetProgramForIndex(ProgramIndex programIndex)
        {
            // Indexes the table by the byte value of the enum, so a value of 16 or more (for
            // example 0xFF) throws ArgumentOutOfRangeException.
            return allPrograms[(byte) programIndex];
        }

        /// <summary>
        ///  Get a program instance (the backing data structure) for current program index
        /// </summary>
        public IProgram GetSelectedProgram()
        {
            return allPrograms[(byte) SelectedProgramIndex];
        }

        /// <summary>
        /// Tells whether the hearing instrument feature values are at fitted values
        /// </summary>
        /// <returns>True if all feature values are fitted on this hearing instrument, false otherwise</returns>
        public bool IsSelectedProgramAtFittedValues()
        {
            // The comparison is against the fitted defaults from GainInfoDefault; any gain
            // difference or any changed feature in the selected program counts as not fitted.
            if (GainInfo != GainInfoDefault()) // gains are not at fitted values
            {
                return false;
            }

            Program selectedProgram = (Program) GetSelectedProgram();
            if (selectedProgram.AnyChangedFeatures())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restores (if needed) feature values for HA with version >= 1.2.0 (E1) - Gains and all features if HI platform >= E1, no changes otherwise.
        /// Has no effect if hearing instrument is not in connected state.
        /// </summary>
        public void ResetSelectedProgramToFittedValues(bool playMelody = true)
        {
            logger.Trace("{0}: ResetSelectedProgramToFittedValues", FormatSide());

            // A no-op unless Connected.
            if (State != HearingInstrumentState.Connected)
            {
                return;
            }

            try
            {
                // All resets run between BeginUpdating and EndUpdating, with EndUpdating in
                // finally so it runs even if a reset throws.
                BeginUpdating();
                bool melodyPlayed = false;

                GainInfo fittedGainInfo = GainInfoDefault();
                if (GainInfo != fittedGainInfo)
                {
                    // Gains are reset without their own melody; one VolumeChange melody is played
                    // below if anything at all was reset and playMelody is true.
                    SetGainInfo(fittedGainInfo, false);
                    melodyPlayed = true;
                }

                Program selectedProgram = (Program) GetSelectedProgram();

                // Check for sound enhancer features
                if (selectedProgram.AnyChangedSoundEnhancerFeatures())
                {
                    selectedProgram.ResetSoundEnhancerFeatures(false);
                    melodyPlayed = true;
                }

                // Check for tinnitus manager features
                if (selectedProgram.AnyChangedTinnitusManagerFeatures())
                {
                    // From HA 1.2.0 we back up TM settings as well.
                    selectedProgram.ResetTinnitusManagerFeatures(false);
                    melodyPlayed = true;
                }

                if (melodyPlayed && playMelody)
                {
                    this.Melody = HearingInstrumentMelody.VolumeChange;
                }

                // The vent is set to open at the end whether or not anything else changed.
                if (ActiveVent != ActiveVentState.VentOpen)
                {
                    ActiveVent = ActiveVentState.VentOpen;
                }
            }
            finally
            {
                EndUpdating();
            }
        }

        /// <summary>
        ///  Get the native environment ids of the view from the current program index
        /// </summary>
        public uint[] GetNativeEnvironmentIdsArray()
        {
            // Seven ids in a fixed order: P1 to P4 from list positions 0 to 3, then AutoPhone,
            // StreamerA and BTB.
            uint[] nativeEnvIDsArray = new uint[7];

            // p1, p2, p3, p4
            for (int i = 0; i < 4; i++)
            {
                nativeEnvIDsArray[i] = allPrograms[i].NativeEnvironmentId;
            }

            // auto phone, streamer a, btb
            nativeEnvIDsArray[4] = GetProgramForIndex(ProgramIndex.AutoPhone).NativeEnvironmentId;
            nativeEnvIDsArray[5] = GetProgramForIndex(ProgramIndex.StreamerA).NativeEnvironmentId;
            nativeEnvIDsArray[6] = GetProgramForIndex(ProgramIndex.BTB).NativeEnvironmentId;

            return nativeEnvIDsArray;
        }

        /// <summary>
        ///  Generate the huge serialized data for all standard features in all programs.
        /// </summary>
        public byte[] GetAllStdFeaturesArray()
        {
            // The feature count of program 0 decides the layout: the Dooku count gives 9 programs,
            // anything else gives 4. Example: 10 features and 4 programs give a 40-byte array in
            // which the program at index 2 starts at byte 20.
            byte nbOfStdFeatures = allPrograms[0].StandardFeatures.NbOfStandardFeatures;

            // HI HW survey to v1.4 mandates we allow up to 9 programs
            int nbOfPrograms = 0;
            if (nbOfStdFeatures == StandardFeatures.NbOfStandardFeaturesDooku)
            {
                nbOfPrograms = 9;
            }
            else
            {
                nbOfPrograms = 4;
            }

            byte[] allStdFeaturesArray = new byte[nbOfPrograms * nbOfStdFeatures];

            foreach (Program program in AllPrograms)
            {
                // Only programs whose index is below the program count are copied, each into slot
                // index × feature count; a program without features contributes a default block of
                // the same size.
                if (program.Index < (ProgramIndex) nbOfPrograms)
                {
                    var standardFeatures = program.StandardFeatures;
                    if (standardFeatures == null)
                    {
                        standardFeatures = StandardFeatures.Default(nbOfStdFeatures);
                    }

                    Array.Copy(
                        standardFeatures.StandardFeaturesBLE.StandardFeaturesArray, 0, allStdFeaturesArray,
                        (byte) program.Index * nbOfStdFeatures, nbOfStdFeatures);
                }
            }

            return allStdFeaturesArray;
        }

        internal void SetRSSI(int rssiValue)
        {
            int rssi = rssiValue;

            // Readings are clamped into -108..-32, and 0 is treated like the weakest value.
            // Examples: 0 gives -108, -120 gives -108, -20 gives -32, -70 stays -70.
            if (rssiValue == 0 || rssiValue < -108)
            {
                rssi = -108;
            }
            else if (rssiValue > -32)
            {
                rssi = -32; // The hearing instrument is always reporting this as the worst case scenario. We adjust it to be in line with the product description.
            }

            // Each sample updates the average and notifies listeners at once; the log shows the
            // raw input next to the average.
            rssiMovingAverage.AddValue(rssi);
            logger.Trace("{0}: SetRSSI: {1}dB MovingAverage={2}", FormatSide(), rssiValue, rssiMovingAverage);
            OnRSSIUpdated(this.RSSI);
        }
    }
}
