/*
 * Models one hearing instrument program slot. It holds the slot's serialized settings and derives
 * values from them, such as the unified environment id, the device type and whether the program is
 * fitted. From a feature database it builds feature descriptors keyed by the default standard
 * feature command ids, and lets callers read and change default and current feature values.
 * Several of these lookups consult the program at the same index on the other ear through OwnerHI,
 * so an owner must be attached before descriptors can be built. Property setters raise
 * PropertyChanged, and changes to the feature arrays fire the two feature events and are relayed
 * to the owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Common;
using Common.Logging;
using Newtonsoft.Json;
using CyveZo.App.Common;
using CyveZo.App.HI;
using CyveZo.App.Tracing;
using CyveZo.Messages;
using CyveZo.Messages.HI.Program;

namespace Model
{
    /// <summary>
    /// A Program holds name, settings and user control values for a specific instrument program.
    /// </summary>
    /// <threadsafety instance="false" static="false" />
    /// <remarks>
    /// Is <c>internal set</c> on most major properties because all updates should go through the owner hearing instrument,
    /// ensuring the update is relay'ed to other Programs.
    /// </remarks>
    public class Program : NotifyPropertyChangedBase, IProgram, INotifyPropertyChanged, IAdvancedFeatures
    {
        /// <summary>
        /// Defaults used by the field initialisers, the constructor's optional parameters and
        /// Reset. A reset program therefore matches a freshly constructed one in these five values.
        /// </summary>
        const uint DefaultEnvironmentId = 0;
        const ProgramInputMode DefaultInputMode = ProgramInputMode.NoInputMode;
        const ProgramCategory DefaultCategory = ProgramCategory.NoDevice;
        const ProgramAccessoryType DefaultAccessoryType = ProgramAccessoryType.NoAccessory;
        const bool DefaultTSGEnabled = false;

        #region Internal properties

        /// <summary>
        /// Stores the results of GetFeatureDescriptorForFeatureWithName by feature name, null
        /// results included. In this class it is cleared only by the DefaultStandardFeatures
        /// setter, which clears it here and on the other ear's program at the same index, and by
        /// Reset.
        /// </summary>
        AdvancedFeaturesCache advancedFeaturesCache = new AdvancedFeaturesCache();
        /// <summary>
        /// Back reference to the owning instrument. It is not serialized, so it is null after
        /// either constructor or a JSON load until the owner sets it. Without it most derived
        /// properties fall back to simple answers and no feature descriptors can be built.
        /// </summary>
        [JsonIgnore] internal HearingInstrument OwnerHI { get; set; }
        /// <summary>
        /// Serialized but private. Besides logging, it decides which instrument counts as the other
        /// ear in the TSG and cross-ear feature lookups. It is also passed on when natural sound
        /// value names are converted to a side-specific form.
        /// </summary>
        [JsonProperty] HearingInstrumentSide Side { get; set; }
        #endregion

        #region Public logged/persisted properties
        /// <summary>
        /// Set only by the constructor or by JSON. Every classification below (manual, streaming,
        /// auto, fitted) and every cross-ear lookup is keyed on it.
        /// </summary>
        [JsonProperty] public ProgramIndex Index { get; private set; }

        #region NativeEnvironmentId (LoggedProperty)
        uint nativeEnvironmentId = DefaultEnvironmentId;
        [JsonProperty("NativeEnvId")] public uint NativeEnvironmentId {
            get { return nativeEnvironmentId; }
            // There is no equality check, so every assignment logs and raises change
            // notifications, even when the value is the same. UnifiedEnvironmentId is notified as
            // well because it is computed from this field.
            internal set
            {
                logger.Trace("{0}, {1}:SetNativeEnvironmentId: {2}", Side, Index, value);

                nativeEnvironmentId = value;
                RaisePropertyChanged(() => NativeEnvironmentId);
                RaisePropertyChanged(() => UnifiedEnvironmentId);
            }
        }

        #region UnifiedEnvironmentId (DerivedProperty)
        [JsonIgnore]
        public uint UnifiedEnvironmentId {
            get {
                var presetIndex = HearingGlobals.PresetIndexFromProgramIndex(Index);
                if (presetIndex >= 0 && presetIndex <= PresetIndex.P4)
                {
                    // A native id of 0 on a manual preset is reported as 1, before any brand
                    // conversion is attempted.
                    if (nativeEnvironmentId == 0)
                    {
                        return 1;
                    }
                    // With no owner, a P6 owner, or a Dooku-or-later owner, the native id is
                    // returned unchanged. Only older non-P6 owners go through a brand table.
                    // Example: the Obrirex table turns its CR2 id into 52, while the CyveZo table
                    // turns its CR2 id into 51.
                    if (OwnerHI != null && !OwnerHI.Info.IsP6)
                    {
                        if (!OwnerHI.Info.IsAtLeastDooku)
                        {
                            if (OwnerHI.Info.ProductInfo.Brand == ProductInformationBrand.Obrirex)
                            {
                                return ConvertManualProgramEnvironmentIdFromP4P5ObrirexToUnified(nativeEnvironmentId);
                            }
                            else
                            {
                                return ConvertManualProgramEnvironmentIdFromP4P5CyveZoToUnified(nativeEnvironmentId);
                            }
                        }
                    }
                    return nativeEnvironmentId;
                }
                else if(presetIndex == PresetIndex.AutoPhone)
                {
                    return 100;
                }
                else if (presetIndex == PresetIndex.Streamer)
                {
                    if(AccessoryType != ProgramAccessoryType.SpouseMicType1 &&
                       AccessoryType != ProgramAccessoryType.SpouseMicType2 &&
                       AccessoryType != ProgramAccessoryType.SpouseMicProType2 &&
                       AccessoryType != ProgramAccessoryType.SpouseMicMicroType2 ) {
                        return 111;
                    }
                    else
                    {
                        return 110;
                    }
                }
                else if (Index == ProgramIndex.IPhone )
                {
                    return 120;
                }
                else
                {
                    return 121;
                }
            }
        }
        #endregion
        #endregion

        #region InputMode (LoggedProperty)
        ProgramInputMode inputMode = DefaultInputMode;
        /// <summary>
        /// InitialiseFeatureDescriptors reads the input mode: Speech.Focus is synthesised only for
        /// AdaptiveDirectionality or Softswitching. The descriptor list reflects the mode in effect
        /// when it was last built.
        /// </summary>
        [JsonProperty] public ProgramInputMode InputMode
        {
            get { return inputMode; }
            internal set
            {
                if (inputMode != value)
                {
                    logger.Trace("{0}, {1}:SetInputMode: {2}", Side, Index, value);

                    inputMode = value;
                    RaisePropertyChanged(() => InputMode);
                }
            }
        }
        #endregion

        #region Name
        /// <summary>
        /// Holds the full text last given to SetFittedName, while Name keeps at most eleven text
        /// elements. When this class writes JSON, Order 999 places OriginalName after Name. On
        /// reading it back, the Name setter runs first and overwrites OriginalName through
        /// SetFittedName, and then the stored full text is applied.
        /// </summary>
        [JsonProperty(Order = 999)] public string OriginalName { get; protected set; }

        string name = "";
        [JsonProperty] public string Name {
            get { return name; }
            // An instrument write happens only when the stored, truncated name changes. Example:
            // after "Restaurant 12" is stored as "Restaurant ", setting "Restaurant 34" also
            // truncates to "Restaurant ". The second call updates OriginalName but writes nothing.
            // The task from WriteInstrumentName is handed to FireAndForgetSafeAsync and not
            // awaited. With no owner nothing is written.
            set
            {
                logger.Trace("{0}, {1}:SetName: {2}", Side, Index, value);

                string old = name;
                this.SetFittedName(value);
                if (name != old)
                {
                    OwnerHI?.WriteInstrumentName(Index, name)?.FireAndForgetSafeAsync();
                }
            }
        }

        /// <summary>
        /// Updates OriginalName and the stored name without writing to the instrument. The Name
        /// setter calls it and then decides on the write itself. PropertyChanged is raised only
        /// when the stored value actually changes.
        /// </summary>
        internal void SetFittedName(string name) {
            string old = this.name;

            logger.Trace("{0}, {1}:SetNameFitted: {2}", Side, Index, name);

            OriginalName = name;
            // Length is counted in text elements. A base letter with a combining mark, or a
            // surrogate pair, counts as one element and is never split. A 14-element name keeps
            // elements 0 to 10.
            if (new StringInfo(name).LengthInTextElements > 11) {
                var builder = new StringBuilder();
                foreach (var i in StringInfo.ParseCombiningCharacters(name).Take(11)) {
                    builder.Append(StringInfo.GetNextTextElement(name, i));
                }

                this.name = builder.ToString();
            }
            else {
                this.name = name;
            }

            if (this.name != old) {
                RaisePropertyChanged(() => Name);
            }
        }
        #endregion

        #region Category (LoggedProperty)
        ProgramCategory category = DefaultCategory;
        [JsonProperty] public ProgramCategory Category {
            get { return category; }
            internal set
            {
                // HasDevice and DeviceType are both computed from the category, so they are
                // notified together with it.
                if (category != value)
                {
                    logger.Trace("{0}, {1}:SetCategory: {2}", Side, Index, value);

                    category = value;
                    RaisePropertyChanged(() => Category);
                    RaisePropertyChanged(() => HasDevice);
                    RaisePropertyChanged(() => DeviceType);
                }
            }
        }
        #endregion

        #region AccessoryType (LoggedProperty)
        ProgramAccessoryType accessoryType = DefaultAccessoryType;
        [JsonProperty("AccType")] public ProgramAccessoryType AccessoryType {
            get { return accessoryType; }
            internal set
            {
                // The accessory affects DeviceType for the streamer category and picks 110 or 111
                // for the Streamer preset's unified environment id. DeviceType is notified along
                // with this property.
                if (accessoryType != value)
                {
                    logger.Trace("{0}, {1}:SetAccessoryType: {2}", Side, Index, value);

                    accessoryType = value;
                    RaisePropertyChanged(() => AccessoryType);
                    RaisePropertyChanged(() => DeviceType);
                }
            }
        }
        #endregion

        #region HasDevice (DerivedProperty)
        /// <summary>
        /// With no owner, the null-conditional comparison of MixInState is true, so the result is
        /// false. Any mix-in state other than NoMixIn also reports no device.
        /// </summary>
        [JsonIgnore] public bool HasDevice { 
            get {
                if (OwnerHI?.MixInState != HIMixInState.NoMixIn) 
                    return false;
                // A DAI program on a Dooku-or-later owner without its own TSG reports no device in
                // one case. That happens when the other ear is not Disconnected and its program at
                // the same index has TSG enabled.
                if (Category == ProgramCategory.DeviceAudioInput && 
                    !TSGEnabled && OwnerHI?.Info is not null && OwnerHI.Info.IsAtLeastDooku) {
                    var otherEar = Side == HearingInstrumentSide.Right
                        ? OwnerHI.OwnerHS.HILeft
                        : OwnerHI.OwnerHS.HIRight;
                    if (otherEar.State != HearingInstrumentState.Disconnected && otherEar.GetProgramForIndex(Index).TSGEnabled) {
                        return false;
                    }
                }
                
                // On Dooku or later, a NoDevice category counts as having a device exactly when
                // TSG is enabled. In every other case, any category except NoDevice counts.
                // Example: a Dooku owner, category NoDevice and TSG on gives true.
                if (Category == ProgramCategory.NoDevice && OwnerHI?.Info is not null && OwnerHI.Info.IsAtLeastDooku) {
                    return TSGEnabled;
                }
                return Category != ProgramCategory.NoDevice;
            }
        }
        #endregion

        #region DeviceType (DerivedProperty)
        [JsonIgnore] public ProgramDeviceType DeviceType { 
            get {
                // Here local TSG on Dooku or later gives NoDevice, although HasDevice returns true
                // in that case. With no owner the mix-in test is true, so the result is NoDevice.
                if (OwnerHI?.MixInState != HIMixInState.NoMixIn || (OwnerHI?.Info.IsAtLeastDooku == true && TSGEnabled)) {
                    return ProgramDeviceType.NoDevice;
                }

                // Unlike HasDevice, this check on the other ear's TSG applies to every category,
                // not only DAI.
                if (OwnerHI?.Info is not null && OwnerHI.Info.IsAtLeastDooku && !TSGEnabled) {
                    var otherEar = Side == HearingInstrumentSide.Right
                        ? OwnerHI.OwnerHS.HILeft
                        : OwnerHI.OwnerHS.HIRight;
                    if (otherEar.State != HearingInstrumentState.Disconnected && otherEar.GetProgramForIndex(Index).TSGEnabled) {
                        return ProgramDeviceType.NoDevice;
                    }
                }
                
                // Example: DeviceStreamer with SASType2, no mix-in and TSG off on both ears gives
                // StreamerSAS. The same category with an accessory outside the six listed gives
                // NoDevice.
                switch (Category)
                {
                    case ProgramCategory.NoDevice: return ProgramDeviceType.NoDevice;
                    case ProgramCategory.DeviceTelecoil: return ProgramDeviceType.Telecoil;
                    case ProgramCategory.DeviceAudioInput: return ProgramDeviceType.DAI;
                    case ProgramCategory.DeviceStreamer:
                        switch (AccessoryType)
                        {
                            case ProgramAccessoryType.SASType1:
                            case ProgramAccessoryType.SASType2:
                                return ProgramDeviceType.StreamerSAS;
                            case ProgramAccessoryType.SpouseMicType1:
                            case ProgramAccessoryType.SpouseMicType2:
                            case ProgramAccessoryType.SpouseMicProType2:
                            case ProgramAccessoryType.SpouseMicMicroType2:
                                return ProgramDeviceType.StreamerSpouseMic;
                            default: return ProgramDeviceType.NoDevice;
                        }
                    default: return ProgramDeviceType.NoDevice;
                }
            }
        }
        #endregion

        #region IsManualProgram (DerivedProperty)
        // Only C0 (index>=0 and index<=3)!
        [JsonIgnore] public bool IsManualProgram { get { return Index>=ProgramIndex.HearingAid && Index<=ProgramIndex.P4; } }
        #endregion

        #region IsNonDaiManualProgram (DerivedProperty)
        // Only C0 (index>=0 and index<=3) and not PNoDai based
        [JsonIgnore] public bool IsNonDaiManualProgram { get { return IsManualProgram && UnifiedEnvironmentId != 9; } }
        #endregion

        #region IsAutoDAIManualProgram (LoggedProperty)
        bool isAutoDAIManualProgram = false;
        [JsonProperty("IsAutoDAI")] public bool IsAutoDAIManualProgram {
            get { return isAutoDAIManualProgram; }
            // There is no equality check, so every assignment logs and raises PropertyChanged.
            // FittingChanged is set for a true value while the owner is Connecting, or for any
            // value while it is Connected. In any other state FittingChanged is left as it is.
            internal set
            {
                logger.Trace("{0}, {1}:IsAutoDAIManualProgram: {2}", Side, Index, value);

                isAutoDAIManualProgram = value;
                // Forcing a fitting change write on programs after the links are established.
                // This is to inform the ShapeRF S using GW that the program is now an AutoDai program and hence
                // that the console view must present the DAI level and SENS/SPO moved to the specific AutoDai 9-72 range.
                if (OwnerHI != null) 
                {
                    if ((isAutoDAIManualProgram && OwnerHI.State == HearingInstrumentState.Connecting) || 
                        OwnerHI.State == HearingInstrumentState.Connected) 
                    {
                        OwnerHI.FittingChanged = true;
                    }
                }

                RaisePropertyChanged(() => IsAutoDAIManualProgram);
            }
        }
        #endregion

        #region IsStreamingProgram (DerivedProperty)
        /// <summary>
        /// The range StreamerA to StreamerC follows the enum order. IsFitted treats these programs
        /// as always fitted.
        /// </summary>
        [JsonIgnore] public bool IsStreamingProgram { get { return Index>=ProgramIndex.StreamerA && Index<=ProgramIndex.StreamerC; } }
        #endregion

        #region IsAutoProgram (DerivedProperty)
        /// <summary>
        /// Only these three indices count as auto programs. The NotUsed variants and AutoPhone_BTB
        /// do not.
        /// </summary>
        [JsonIgnore] public bool IsAutoProgram { get { return Index == ProgramIndex.AutoPhone || Index == ProgramIndex.IPhone || Index == ProgramIndex.BTB; } }
        #endregion

        #region IsFitted (LoggedProperty)
        [JsonProperty] public bool IsFitted
        {
            get
            {
                // The HearingAid slot always reports fitted, whatever the stored flag says.
                if (Index == ProgramIndex.HearingAid) {
                    return true;
                }

                // Include AutoPhone, BTB, NotApplicable for IsFitted and IsAvailable
                if((IsAutoProgram && Index != ProgramIndex.NotUsed && Index != ProgramIndex.NotUsedA && Index != ProgramIndex.NotUsedB && Index != ProgramIndex.NotUsedC && Index != ProgramIndex.NotUsedD && Index != ProgramIndex.AutoPhone_BTB) || IsStreamingProgram) {
                    // On Dooku or later the IPhone and BTB auto programs report not fitted.
                    // AutoPhone and the streaming programs still report fitted. On older owners,
                    // or with no owner, all of them report fitted.
                    if (OwnerHI?.Info.IsAtLeastDooku == true) {
                        return Index != ProgramIndex.IPhone && Index != ProgramIndex.BTB;
                    }

                    return true;
                }

                // For every other index the stored flag decides. The setter stores and notifies
                // for any index, even where the getter ignores the flag.
                return isFitted;
            }
            internal set
            {
                logger.Trace("{0}, {1}:SetIsFitted: {2}", Side, Index, value);

                isFitted = value; 
                RaisePropertyChanged(() => IsFitted);
            }
        }
        bool isFitted = false;
        #endregion

        #region IsAvailable (LoggedProperty)
        bool isAvailable = false;
        [JsonProperty("IsAvail")] public bool IsAvailable {
            get { return isAvailable; }
            internal set
            {
                // Assigning the same value skips the log and the extra logic but still raises
                // PropertyChanged, through the else branch below.
                if (isAvailable != value)
                {
                    logger.Trace("{0}, {1}:SetIsAvailable: {2}", Side, Index, value);

                    isAvailable = value;
                    RaisePropertyChanged(() => IsAvailable);

                    //Hack to fix HOABL-2298
                    if (OwnerHI != null)
                    {
                        // Finds the last fitted program in OwnerHI.ManualPrograms order on each
                        // change. If this program is that one, is fitted, has just become
                        // unavailable, is not HearingAid, has unified environment 9 and is not yet
                        // AutoDAI, it is switched to AutoDAI. This goes through the property
                        // setter, so FittingChanged may also be set. Example: P1 and P3 are fitted
                        // in that order and P3 qualifies; P3 becomes AutoDAI, but the same change
                        // on P1 does nothing.
                        var lastManualProgram = OwnerHI.ManualPrograms.Where(program => program.IsFitted).ToList().Last();
                        if (IsManualProgram && IsFitted                    &&
                            !isAvailable                                   && 
                            Index != ProgramIndex.HearingAid               && 
                            Index == lastManualProgram.Index      && 
                            UnifiedEnvironmentId == 9                      && 
                            !isAutoDAIManualProgram)
                        {
                            IsAutoDAIManualProgram = true;
                        }

                    }
                    
                }
                else
                {
                    RaisePropertyChanged(() => IsAvailable);
                }
            }
        }
        #endregion

        #region LastKnownMicrophoneVolume (DerivedProperty)
        Volume lastKnownMicrophoneVolume = Volume.Undefined();
        [JsonIgnore] public Volume LastKnownMicrophoneVolume {
            get {

                // In demo mode, if no microphone volume has been recorded, the owner's default is
                // returned.
                if ( OwnerHI != null && OwnerHI.IsInDemoMode() && lastKnownMicrophoneVolume.IsUndefined())
                {
                    return OwnerHI.DefaultMicrophoneVolume;
                }

                Volume volume = lastKnownMicrophoneVolume;
                // A muted recorded volume is reported with CurrentVolume set to the last unmuted
                // attenuation. The setter stores without any notification.
                if (lastKnownMicrophoneVolume.Muted)
                {
                    volume.CurrentVolume = lastKnownUnmutedMicrophoneAttenuation;
                }
                return volume;
            }

            set{
                logger.Trace("{0}, {1}:SetLastKnownMicrophoneVolume: {2}", Side, Index, value);

                lastKnownMicrophoneVolume = value;
            }
        }
        #endregion

        #region LastKnownDeviceVolume (DerivedProperty)
        Volume lastKnownDeviceVolume = Volume.Undefined();
        [JsonIgnore] public Volume LastKnownDeviceVolume {
            get
            {
               
                // Works like the microphone volume: the owner's default in demo mode while nothing
                // is recorded, and the last unmuted device attenuation as the level of a muted
                // volume.
                if ( OwnerHI != null && OwnerHI.IsInDemoMode() && lastKnownDeviceVolume.IsUndefined())
                {
                    return OwnerHI.DefaultDeviceVolume;
                }

                Volume volume = lastKnownDeviceVolume;
                if (lastKnownDeviceVolume.Muted)
                {
                    volume.CurrentVolume = lastKnownUnmutedDeviceAttenuation;
                }
                return volume;
            }

            set{
                logger.Trace("{0}, {1}:SetLastKnownDeviceVolume: {2}", Side, Index, value);

                lastKnownDeviceVolume = value;
            }
        }
        /// <summary>
        /// Starts at 170, and Reset restores 170. It supplies the level reported for a muted
        /// microphone volume.
        /// </summary>
        byte lastKnownUnmutedMicrophoneAttenuation = 170;
        #endregion

        #region LastKnownUnmutedMicrophoneAttenuation (DerivedProperty)
        /// <summary>
        /// Like the device counterpart below, this internal value only logs and stores. Nothing is
        /// notified, and it is not serialized.
        /// </summary>
        [JsonIgnore] internal byte LastKnownUnmutedMicrophoneAttenuation
        {
            get { return lastKnownUnmutedMicrophoneAttenuation; }
            set{
                logger.Trace("{0}, {1}:SetLastKnownUnmutedMicrophoneAttenuation: {2}", Side, Index, value);

                lastKnownUnmutedMicrophoneAttenuation = value;
            }
        }
        #endregion

        #region LastKnownUnmutedDeviceAttenuation (DerivedProperty)
        byte lastKnownUnmutedDeviceAttenuation = 170;
        [JsonIgnore] internal byte LastKnownUnmutedDeviceAttenuation
        {
            get { return lastKnownUnmutedDeviceAttenuation;}
            set{
                logger.Trace("{0}, {1}:SetLastKnownUnmutedDeviceAttenuation: {2}", Side, Index, value);

                lastKnownUnmutedDeviceAttenuation = value;
            }
        }
        #endregion

        #region LastKnownGainInfo
        GainInfo lastKnownGainInfo = null;
        [JsonIgnore] public GainInfo LastKnownGainInfo {
            get {
                // Null means nothing has been recorded. With an owner, each read then returns
                // GainInfo.Default for the owner's Info. Without an owner the read returns null.
                // Reset sets it back to null.
                if (lastKnownGainInfo != null || OwnerHI == null) {
                    return lastKnownGainInfo;
                }
                return GainInfo.Default(OwnerHI.Info);
            }

            set { 
                logger.Trace("{0}, {1}:SetLastKnownGainInfo: {2}", Side, Index, value);

                lastKnownGainInfo = value;
            }
        }
        #endregion

        #region ActiveVent (LoggedProperty)
        ActiveVentState activeVent;
        /// <summary>
        /// Not serialized and not touched by Reset. The setter logs only Side, not Index, and
        /// raises no notification.
        /// </summary>
        [JsonIgnore] public ActiveVentState ActiveVent {
            get { return activeVent; }
            set {
                logger.Trace("{0}, ActiveVent: {1}", Side, value);

                activeVent = value;
            }
        }
        #endregion
        #endregion

        #region DefaultStandardFeatures
        StandardFeatures defaultStandardFeatures = null;
        /// <summary>
        /// Holds the fitted default command id for each standard feature slot. Both the getter and
        /// the setter go through Clone(). A non-null value rebuilds the feature descriptors, and
        /// null empties the list. During JSON loading OwnerHI is still null, so the rebuild stops
        /// early, and the list stays empty until InitialiseFeatureDescriptors runs again with an
        /// owner.
        /// </summary>
        [JsonProperty("DefStdFea")] internal StandardFeatures DefaultStandardFeatures {
            get { return defaultStandardFeatures?.Clone(); }
            set {
                logger.Trace("{0}, {1}:SetDefaultStandardFeatures: {2}", Side, Index, value);

                if (value != null) {
                    defaultStandardFeatures = value.Clone();
                    InitialiseFeatureDescriptors();
                }
                else {
                    defaultStandardFeatures = null;
                    ResetFeatureDescriptorList();
                }
                // The cache is cleared after the descriptors are rebuilt and before the events
                // fire. Handlers that query features therefore see the new set, and null results
                // cached earlier are dropped too.
                advancedFeaturesCache.Clear();
                // explicit cache invalidation of other ear, as the property change is not accessible from certain paths that call this setter
                if (OwnerHI?.OwnerHS?.HILeft != null && OwnerHI?.OwnerHS?.HIRight != null) {
                    var other =
                        OwnerHI.OwnerHS.GetHearingInstrumentForSide((Side == HearingInstrumentSide.Left)
                            ? HearingInstrumentSide.Right
                            : HearingInstrumentSide.Left) as HearingInstrument;
                    (other?.GetProgramForIndex(Index) as Program)?.advancedFeaturesCache.Clear();
                }

                // The local event fires first, then the owner is notified under the event's name.
                DefaultFeatureValuesChanged?.Invoke();
                OwnerHI?.RaiseDerivedPropertyChanged(nameof(DefaultFeatureValuesChanged));
            }
        }
        public event DefaultFeatureValuesChanged DefaultFeatureValuesChanged;
        #endregion

        #region StandardFeatures
        /// <summary>
        /// Reset clears both flags. Within this class only the second is ever set, by
        /// ReapplyStandardFeatures, and only around its reassignment of StandardFeatures.
        /// </summary>
        internal bool OngoingStandardFeaturesAlignment;
        internal bool OngoingStandardFeaturesReapply;

        StandardFeatures standardFeatures = null;
        [JsonProperty("StdFea")] internal StandardFeatures StandardFeatures {
            get { return standardFeatures?.Clone(); }
            set
            {
                // On a change the setter stores Clone() of the value, null included, and fires
                // CurrentFeatureValuesChanged followed by the owner notification.
                // SetStandardFeaturesCommandId relies on this to publish each single-slot edit.
                if (standardFeatures != value)
                {
                    logger.Trace("{0}, {1}:SetStandardFeatures: {2}", Side, Index, value);

                    standardFeatures = value?.Clone();
                    CurrentFeatureValuesChanged?.Invoke();
                    OwnerHI?.RaiseDerivedPropertyChanged(nameof(CurrentFeatureValuesChanged));
                }
            }
        }

        /// <summary>
        /// Stores the given object as it is: no Clone(), no events and no cache work.
        /// </summary>
        internal void SetStandardFeatures(StandardFeatures features) {
            standardFeatures = features;
        }


        public event CurrentFeatureValuesChanged CurrentFeatureValuesChanged;
        #endregion

        #region Constructors
        public Program(HearingInstrumentSide side, ProgramIndex index, string name = "",
            uint nativeEnvironmentId = DefaultEnvironmentId, ProgramCategory category = DefaultCategory,
            ProgramInputMode inputMode = DefaultInputMode)
        {
            // An empty name is replaced by the index label. The Name setter then applies
            // truncation and fills OriginalName. No instrument write happens, because OwnerHI is
            // still null. Side and Index are assigned first so that the setter's log line shows
            // them.
            if(name == "") {
                name = DefaultName(index);
            }
            logger.Debug("Program Constructor Side: {0} Index: {1} Name: {2}", side, index, name);

            Side   = side;
            Index  = index;
            Name   = name;
            // These three are written to the fields directly, so construction raises no
            // notification for them.
            this.nativeEnvironmentId = nativeEnvironmentId;
            this.category = category;
            this.inputMode = inputMode;
        }
        /// <summary>
        /// Leaves every field at its initialiser and lets Json.NET fill the members marked
        /// JsonProperty. OwnerHI stays null until the owner sets it.
        /// </summary>
        [JsonConstructor] public Program()
        {
            logger.Debug("Program JsonConstructor");

        }
        #endregion

        #region SanityCheck
        public bool SanityCheck()
        {
            // Check bounds on enumerations
            if (Index     < ProgramIndex.HearingAid   || 
                Index     > ProgramIndex.AutoPhone_BTB) {
                return false;
            }
            if (String.IsNullOrEmpty(name))       
            { 
                // A null or empty name passes only for the IPhone or BTB index on a Dooku-or-later
                // owner. With no owner such a name always fails.
                if (OwnerHI?.Info.IsAtLeastDooku != true || (Index != ProgramIndex.IPhone && Index != ProgramIndex.BTB))
                {
                    return false; 
                }
            }
            // Catches category numbers read from JSON that lie outside the enum. InputMode and
            // AccessoryType are not checked.
            if (!Enum.IsDefined(typeof(ProgramCategory), category))
            {
                return false;
            }

            // Each feature set is checked only when present, so null sets pass.
            if (defaultStandardFeatures != null && !defaultStandardFeatures.SanityCheck()) {
                return false;
            }

            if (standardFeatures != null && !standardFeatures.SanityCheck()) {
                return false;
            }

            return true;
        }
        #endregion

        #region Internal
        /// <summary>
        /// Label for each index, used by the constructor and Reset. Indices not listed, HearingAid
        /// among them, get null.
        /// </summary>
        internal static string DefaultName(ProgramIndex programIndex)
        {
            switch (programIndex)
            {
                case ProgramIndex.P1: return "P1";
                case ProgramIndex.P2: return "P2";
                case ProgramIndex.P3: return "P3";
                case ProgramIndex.P4: return "P4";
                case ProgramIndex.NotUsed:
                case ProgramIndex.NotUsedA:
                case ProgramIndex.NotUsedB:
                case ProgramIndex.NotUsedC:
                case ProgramIndex.NotUsedD:return "N/A";
                case ProgramIndex.AutoPhone: return "AutoPhone";
                case ProgramIndex.StreamerA: return "StreamerA";
                case ProgramIndex.StreamerB: return "StreamerB";
                case ProgramIndex.StreamerC: return "StreamerC";
                case ProgramIndex.IPhone: return "iPhone";
                case ProgramIndex.BTB: return "BTB";
                case ProgramIndex.AutoPhone_BTB: return "AutoPhone_BTB";
                default: return null;
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Writes the fields directly, so there is no PropertyChanged, no feature event and no
        /// instrument write. OriginalName, ActiveVent, Side, Index and OwnerHI are left as they
        /// are. After the list is emptied and the cache cleared, every descriptor lookup returns
        /// null until the descriptors are rebuilt.
        /// </summary>
        internal void Reset() {
            logger.Trace("{0}, {1}:Reset", Side, Index);


            nativeEnvironmentId = DefaultEnvironmentId;
            inputMode   = DefaultInputMode;
            name        = DefaultName(Index);
            category    = DefaultCategory;
            accessoryType = DefaultAccessoryType;
            isAutoDAIManualProgram = false;
            isFitted    = false;
            isAvailable = false;
            ResetLastKnownVolumes();
            lastKnownUnmutedMicrophoneAttenuation = 170;
            lastKnownUnmutedDeviceAttenuation = 170;
            lastKnownGainInfo = null;
            defaultStandardFeatures = null;
            standardFeatures = null;
            advancedFeaturesCache.Clear();
            ResetFeatureDescriptorList();
            tsgEnabled = DefaultTSGEnabled;
            OngoingStandardFeaturesAlignment = false;
            OngoingStandardFeaturesReapply = false;
        }

        /// <summary>
        /// Makes both recorded volumes Undefined, which in demo mode sends the getters back to the
        /// owner defaults. The unmuted attenuations are left as they are.
        /// </summary>
        internal void ResetLastKnownVolumes() {
            logger.Trace("{0}, {1}:ResetLastKnownVolumes",Side, Index);

            lastKnownMicrophoneVolume = Volume.Undefined();
            lastKnownDeviceVolume = Volume.Undefined();
        }

        /// <summary>
        /// Used for older non-P6 instruments of the CyveZo brand. Both Silk variants and any
        /// unknown value map to 1. Speech maps to 4, whereas the Obrirex table maps Music to 4.
        /// </summary>
        static uint ConvertManualProgramEnvironmentIdFromP4P5CyveZoToUnified(uint p4p5CyveZoEnvironmentId)
        {
            switch (p4p5CyveZoEnvironmentId)
            {
                case (uint)HIP4P5CyveZoEnvironmentId.HA1:   return 1;
                case (uint)HIP4P5CyveZoEnvironmentId.HA2:   return 2;
                case (uint)HIP4P5CyveZoEnvironmentId.HA3:   return 3;
                case (uint)HIP4P5CyveZoEnvironmentId.CR1:   return 50;
                case (uint)HIP4P5CyveZoEnvironmentId.CR2:   return 51;
                case (uint)HIP4P5CyveZoEnvironmentId.C1:   return 5;
                case (uint)HIP4P5CyveZoEnvironmentId.C2:   return 7;
                case (uint)HIP4P5CyveZoEnvironmentId.Music: return 6;
                case (uint)HIP4P5CyveZoEnvironmentId.Comfort:return 9;
                case (uint)HIP4P5CyveZoEnvironmentId.Wind:  return 8;
                case (uint)HIP4P5CyveZoEnvironmentId.Speech:return 4;
                case (uint)HIP4P5CyveZoEnvironmentId.HA3Silk:  return 1;
                case (uint)HIP4P5CyveZoEnvironmentId.HA2Silk:  return 1;
                default: return 1;
            }
        }

        /// <summary>
        /// Obrirex counterpart. CR2 maps to 52, separate from CyveZo's 51, and CR3 maps to 3.
        /// Unknown values fall back to 1.
        /// </summary>
        static uint ConvertManualProgramEnvironmentIdFromP4P5ObrirexToUnified(uint p4p5ObrirexEnvironmentId)
        {
            switch (p4p5ObrirexEnvironmentId)
            {
                case (uint)HIP4P5ObrirexEnvironmentId.HA1:    return 1;
                case (uint)HIP4P5ObrirexEnvironmentId.HA2:    return 2;
                case (uint)HIP4P5ObrirexEnvironmentId.CR1:    return 50;
                case (uint)HIP4P5ObrirexEnvironmentId.CR2:    return 52;
                case (uint)HIP4P5ObrirexEnvironmentId.CR3:    return 3;
                case (uint)HIP4P5ObrirexEnvironmentId.C1:     return 5;
                case (uint)HIP4P5ObrirexEnvironmentId.C2:     return 7;
                case (uint)HIP4P5ObrirexEnvironmentId.Wind:   return 8;
                case (uint)HIP4P5ObrirexEnvironmentId.Music:  return 4;
                case (uint)HIP4P5ObrirexEnvironmentId.Comfort: return 9;
                default: return 1;
            }
        }
        #endregion

        #region Feature descriptors
        /// <summary>
        /// Built by InitialiseFeatureDescriptors or replaced wholesale by SetFeatureDescriptors.
        /// GetFeatureDescriptorForFeatureWithName filters it before a descriptor reaches callers.
        /// </summary>
        List<FeatureDescriptor> featureDescriptors = new List<FeatureDescriptor>();

        void ResetFeatureDescriptorList()
        {
            logger.Trace("{0}, {1}:ResetFeatureDescriptorList", Side, Index);

            featureDescriptors.Clear();
        }

        /// <summary>
        /// Combines beamwidth and bandsplit values into one Speech.Focus feature. Command ids are
        /// numbered from 0 in the order the values are found. Example: beamwidth offers Dynamic,
        /// Narrow and Wide, and bandsplit offers High and Mild. The result is SF Automatic 0, SF
        /// Narrow 1 and SF Wide Mild 2, with a counter of 2.
        /// </summary>
        void AddSpeechFocusFeatureDescriptor(FeatureDescriptor beamwidthLFD, FeatureDescriptor bandsplitLFD) {
            var newFVDs = new List<FeatureValueDescriptor>();
            byte newCommandId = 0;
            var featureValueCounter = 0;

            if (beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Dynamic") != -1)
            {
                newFVDs.Add(new FeatureValueDescriptor("SF Automatic", newCommandId++));
            }
            if ((beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Narrow") != -1) && (bandsplitLFD.GetIndexOfFeatureValueWithName("High") != -1))
            {
                newFVDs.Add(new FeatureValueDescriptor("SF Narrow", newCommandId++));
                featureValueCounter++;
            }
            if ((beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Medium") != -1) && (bandsplitLFD.GetIndexOfFeatureValueWithName("Medium") != -1))
            {
                newFVDs.Add(new FeatureValueDescriptor("SF Medium", newCommandId++));
                featureValueCounter++;
            }
            if ((beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Wide") != -1) && (bandsplitLFD.GetIndexOfFeatureValueWithName("Mild") != -1))
            {
                newFVDs.Add(new FeatureValueDescriptor("SF Wide Mild", newCommandId++));
                featureValueCounter++;
            }
            if ((beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Wide") != -1) && (bandsplitLFD.GetIndexOfFeatureValueWithName("Low") != -1))
            {
                newFVDs.Add(new FeatureValueDescriptor("SF Wide Low", newCommandId++));
                featureValueCounter++;
            }

            // The counter skips SF Automatic, so at least two fixed combinations are required. The
            // new descriptor shares the beamwidth slot index.
            if (featureValueCounter > 1) {
                if (inputMode == ProgramInputMode.AdaptiveDirectionality || inputMode == ProgramInputMode.Softswitching) {
                    var newFD = new FeatureDescriptor("Speech.Focus", beamwidthLFD.IndexInStandardFeatures, newFVDs);

                    logger.Trace("{0}, {1}:AddFeatureDescriptor: {2}", Side, Index, newFD);

                    featureDescriptors.Add(newFD);
                }
            }
        }

        /// <summary>
        /// Merges each natural sound with its -Left and -Right value into a single side-neutral
        /// value. A sound is kept only if both halves exist. Off is kept as it is, and ids are
        /// numbered from 0 in the order shown.
        /// </summary>
        void AddNaturalSoundUnifiedFeatureDescriptor(FeatureDescriptor natSoundFD) {
            var newFVDs = new List<FeatureValueDescriptor>();
            byte newCommandId = 0;

            if (natSoundFD.GetIndexOfFeatureValueWithName("Off") != -1) {
                newFVDs.Add(new FeatureValueDescriptor("Off", newCommandId++));
            }
            if ((natSoundFD.GetIndexOfFeatureValueWithName("Beach waves on rock-Left") != -1) && (natSoundFD.GetIndexOfFeatureValueWithName("Beach waves on rock-Right") != -1)) {
                newFVDs.Add(new FeatureValueDescriptor("Beach waves on rock", newCommandId++));
            }
            if ((natSoundFD.GetIndexOfFeatureValueWithName("Brook-Left") != -1) && (natSoundFD.GetIndexOfFeatureValueWithName("Brook-Right") != -1)) {
                newFVDs.Add(new FeatureValueDescriptor("Brook", newCommandId++));
            }
            if ((natSoundFD.GetIndexOfFeatureValueWithName("Idyllic beach-Left") != -1) && (natSoundFD.GetIndexOfFeatureValueWithName("Idyllic beach-Right") != -1)) {
                newFVDs.Add(new FeatureValueDescriptor("Idyllic beach", newCommandId++));
            }
            if ((natSoundFD.GetIndexOfFeatureValueWithName("Ocean surf-Left") != -1) && (natSoundFD.GetIndexOfFeatureValueWithName("Ocean surf-Right") != -1)) {
                newFVDs.Add(new FeatureValueDescriptor("Ocean surf", newCommandId++));
            }
            if ((natSoundFD.GetIndexOfFeatureValueWithName("Ocean waves-Left") != -1) && (natSoundFD.GetIndexOfFeatureValueWithName("Ocean waves-Right") != -1)) {
                newFVDs.Add(new FeatureValueDescriptor("Ocean waves", newCommandId++));
            }
            if ((natSoundFD.GetIndexOfFeatureValueWithName("Ocean waves on shore-Left") != -1) && (natSoundFD.GetIndexOfFeatureValueWithName("Ocean waves on shore-Right") != -1)) {
                newFVDs.Add(new FeatureValueDescriptor("Ocean waves on shore", newCommandId++));
            }
            

            // Added whatever the number of values, even when only Off survives. It shares the slot
            // of the source Tsg.NaturalSound descriptor.
            var newFD = new FeatureDescriptor("Tsg.NaturalSound.Unified", natSoundFD.IndexInStandardFeatures, newFVDs);

            logger.Trace("{0}, {1}:AddFeatureDescriptor: {2}", Side, Index, newFD);

            featureDescriptors.Add(newFD);
        }

        void AddFeatureDescriptor(FeatureDescriptor newFD)
        {
            logger.Trace("{0}, {1}:AddFeatureDescriptor: {2}", Side, Index, newFD);

            featureDescriptors.Add(newFD);

            // Whichever of the beamwidth and bandsplit descriptors arrives second triggers
            // Speech.Focus. If a name occurs more than once in the list, the last match is used.
            if (newFD.Name == "Directionality.BeamwidthLevel" || newFD.Name == "Directionality.BandsplitLevel")
            {
                FeatureDescriptor beamwidthLFD = null;
                FeatureDescriptor bandsplitLFD = null;
                foreach (var featureDescriptor in featureDescriptors)
                {
                    if (featureDescriptor.Name == "Directionality.BeamwidthLevel")
                    {
                        beamwidthLFD = featureDescriptor;
                    }
                    if (featureDescriptor.Name == "Directionality.BandsplitLevel")
                    {
                        bandsplitLFD = featureDescriptor;
                    }
                }
                if (beamwidthLFD != null && bandsplitLFD != null)
                {
                    AddSpeechFocusFeatureDescriptor(beamwidthLFD, bandsplitLFD);
                }
            }
            else if (newFD.Name == "Tsg.NaturalSound") {
                AddNaturalSoundUnifiedFeatureDescriptor(newFD);
            }
        }
        #endregion

        #region Internal methods
        internal void InitialiseFeatureDescriptors()
        {
            logger.Trace("{0}, {1}:InitialiseFeatureDescriptors", Side, Index);

            // The list is emptied before the early returns, so an abandoned build leaves no
            // descriptors. It abandons when there is no owner or the platform is Palpatine4.
            featureDescriptors.Clear();
            if (OwnerHI == null) {
                logger.Trace(" - Abandoned as owner hearing instrument has not yet been set !!!");
                return;
            }

            var hiPlatform = OwnerHI.Info.ProductInfo.Platform;

            if (hiPlatform == ProductInformationPlatform.Palpatine4) {
                logger.Trace(" - Abandoned as owner hearing instrument is palpatine 4 !!!");
                return;
            }

            var session = new FeatureDatabaseSession();
            // The query is scoped by platform, form factor and the current UnifiedEnvironmentId.
            // An empty result still gets its cleanup before returning.
            if(session.PerformQueryForPlatform(hiPlatform, OwnerHI.Info.ProductInfo.FormFactor, new List<uint> { UnifiedEnvironmentId }) == 0) {
                logger.Trace(" - Abandoned as feature database query result is empty !!!");
                session.CleanupQueryResult();
                return;
            }

            if (defaultStandardFeatures != null) {
                // Walks every default slot. The slot number i becomes the descriptor's
                // IndexInStandardFeatures, which later reads and writes use to find this feature's
                // command id.
                for (var i = 0; i < DefaultStandardFeatures.NbOfStandardFeatures; i++) {
                    var commandId = defaultStandardFeatures[i];

                    // A slot holding StandardFeatureDisabled produces no descriptor.
                    if(commandId == StandardFeatures.StandardFeatureDisabled) {
                        continue;
                    }

                    var featureName = session.GetFeatureNameForFeatureValueCommandId(hiPlatform, commandId, UnifiedEnvironmentId);

                    logger.Trace(" - Feature name for feature value command id {0} and unified environment id {1} is: {2}", commandId, UnifiedEnvironmentId, featureName);

                    var featureValueDescriptors = session.GetFeatureValueDescriptorsForFeature(hiPlatform, featureName, UnifiedEnvironmentId);
                    var newFD = new FeatureDescriptor(featureName, i, featureValueDescriptors);

                    var fittedFeatureValueName = newFD.GetNameForFeatureValueWithCommandId(commandId);

                    var addFeature = false;
                    // Pnr.Mode is dropped when the fitted value is Disable or "Off -
                    // PerEnvironment". Otherwise Disable is removed. PerEnvironment is removed
                    // unless it is fitted or the owner is OTC. "Off - PerEnvironment" is removed
                    // on pre-Dooku owners. Example: a fitted PerEnvironment on a pre-Dooku owner
                    // keeps PerEnvironment and loses the other two values.
                    if (featureName == "Pnr.Mode") {
                        if (fittedFeatureValueName != "PerEnvironment") {
                            if (OwnerHI.Info.IsOTC == false) {
                                newFD.RemoveFeatureValueWithName("PerEnvironment");
                            }
                        }
                        if (fittedFeatureValueName != "Disable" && fittedFeatureValueName != "Off - PerEnvironment") {
                            newFD.RemoveFeatureValueWithName("Disable");
                            if (OwnerHI.Info.IsAtLeastDooku == false) {
                                newFD.RemoveFeatureValueWithName("Off - PerEnvironment");
                            }
                            addFeature = true;
                        }
                        else {
                            logger.Trace(" - Feature not added because fitted feature value is: {0}", fittedFeatureValueName);
                        }
                    }
                    else if (featureName == "WindNoiseReduction") {
                        // WindNoiseReduction needs a microphone configuration other than None or
                        // Single. On Dooku or later it is added with Off kept. On older owners it
                        // is added only if the fitted value is not Off, and then Off is removed
                        // from the choices.
                        var microphoneConfiguration = ProductInformationMicrophoneConfiguration.None;
                        if (OwnerHI is not null) {
                            microphoneConfiguration = OwnerHI.Info.ProductInfo.MicrophoneConfiguration;
                        }
                        if ((microphoneConfiguration != ProductInformationMicrophoneConfiguration.None) &&
                            (microphoneConfiguration != ProductInformationMicrophoneConfiguration.Single)) {
                            if (OwnerHI.Info.IsAtLeastDooku || (fittedFeatureValueName != "Off")) {
                                if (OwnerHI.Info.IsAtLeastDooku == false) {
                                    newFD.RemoveFeatureValueWithName("Off");
                                }
                                addFeature = true;
                            }
                            else {
                                logger.Trace(" - Feature not added because fitted feature value is: {0}", fittedFeatureValueName);
                            }
                        }
                        else {
                            logger.Trace(" - Feature not added because microphone configuration is: {0}", microphoneConfiguration);
                        }
                    }
                    else if((TSGEnabled == false) && AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains(featureName)) {
                        logger.Trace(" - Feature not added because tsg is not enabled");
                    }
                    else {
                        addFeature = true;
                    }

                    // A feature left with one value or none is never exposed.
                    if (addFeature && newFD.FeatureValueDescriptors.Count > 1) {
                        AddFeatureDescriptor(newFD);
                    }
                }
            }

            session.CleanupQueryResult();
        }

        /// <summary>
        /// A plain first match by name on the raw list, without the filtering of
        /// GetFeatureDescriptorForFeatureWithName. It returns null when nothing matches.
        /// </summary>
        internal FeatureDescriptor LookupFeatureDescriptor(string featureName)
        {
            foreach (var featureDescriptor in featureDescriptors)
            {
                if (featureDescriptor.Name == featureName)
                {
                    return featureDescriptor;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads this program's default command id from the descriptor's slot and turns it into a
        /// value name. It returns null when the raw list has no such descriptor.
        /// </summary>
        string InternalGetDefFeatValNameForFeatWithName(string featureName)
        {
            var featureDescriptor = LookupFeatureDescriptor(featureName);
            if (featureDescriptor != null)
            {
                var commandId = defaultStandardFeatures[featureDescriptor.IndexInStandardFeatures];
                return featureDescriptor.GetNameForFeatureValueWithCommandId(commandId);
            }
            return null;
        }

        public FeatureDescriptor GetFeatureDescriptorForFeatureWithName(string featureName)
        {
            // Gate for every feature read and write. Feature names listed as disabled in the
            // checker data, a missing owner or hearing system, and a monaural configuration all
            // give null before the cache is consulted.
            if (HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.StandardFeaturesDisabled.Contains(featureName)) {
                return null;
            }
            if (OwnerHI?.OwnerHS == null)
            {
                return null;
            }
            if (OwnerHI.OwnerHS.GetHearingSystemConfiguration() is HearingSystemConfiguration.MonauralLeft or HearingSystemConfiguration.MonauralRight)
            {
                return null;
            }

            // A cached entry is returned even when it is null.
            if (advancedFeaturesCache.HasFeatureDescriptor(featureName)) {
                return advancedFeaturesCache.GetFeatureDescriptor(featureName);
            }

            // A null is cached before the remaining checks. Every early return below therefore
            // stays cached as null until the cache is cleared. Only the successful paths overwrite
            // it with a descriptor.
            advancedFeaturesCache.SetFeatureDescriptor(featureName, null);

            if (AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer.Contains(featureName) && !OwnerHI.OwnerHS.IsSoundEnhancerSupported()) {
                return null;
            }

            // Tinnitus features also need system support. If this program has no TSG, the
            // descriptor is borrowed from the same index on the other ear, which must be in use
            // and have TSG enabled.
            if (AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains(featureName)) {
                if(!OwnerHI.OwnerHS.IsTinnitusManagerSupported()) {
                    return null;
                }
                if (TSGEnabled == false) {
                    if (OwnerHI.OwnerHS.GetHearingInstrumentForSide((Side == HearingInstrumentSide.Right) ? HearingInstrumentSide.Left : HearingInstrumentSide.Right) is not HearingInstrument otherHI
                        || otherHI.GetProgramForIndex(Index) is not Program otherProgram
                        || !otherHI.IsInUse
                        || !otherProgram.TSGEnabled){
                        return null;
                    }
                    if (otherProgram.GetFeatureDescriptorForFeatureWithName(featureName) is FeatureDescriptor d) {
                        // The copy gets slot -1. The default and current value readers then fetch
                        // command ids from the other ear's program instead of from this program's
                        // arrays, and SetStandardFeaturesCommandId ignores it.
                        var copy = new FeatureDescriptor(featureName, -1, 
                            d.FeatureValueDescriptors);
                        advancedFeaturesCache.SetFeatureDescriptor(featureName, copy);
                        return copy;
                    }

                    return null;
                }
            }

            foreach (var featureDescriptor in featureDescriptors)
            {
                if (featureDescriptor.Name == featureName)
                {
                    // Final sanity checks
                    // - Check join when try to derive index of SpeechFocus
                    if (featureName == "Speech.Focus")
                    {
                        // Speech.Focus is exposed only while both underlying descriptors pass this
                        // same gate and both ears agree on its defaults. The OTC exception used
                        // below does not apply here.
                        if (GetFeatureDescriptorForFeatureWithName("Directionality.BeamwidthLevel") == null || GetFeatureDescriptorForFeatureWithName("Directionality.BandsplitLevel") == null)
                        {
                            return null;
                        }
                        if (OwnerHI.OwnerHS.DifferentDefaultFeatureValuesForFeature(Index, featureDescriptor.Name))
                        {
                            return null;
                        }
                        advancedFeaturesCache.SetFeatureDescriptor(featureName, featureDescriptor);
                        return featureDescriptor;
                    }
                    // For other features, differing defaults between the ears hide the feature
                    // unless the owner is OTC.
                    if (OwnerHI.OwnerHS.DifferentDefaultFeatureValuesForFeature(Index, featureDescriptor.Name) && !OwnerHI.Info.IsOTC)
                    {
                        return null;
                    }
                    // - Check if term involved in derivation are in sync
                    if (featureName == "Tsg.NaturalSound" || featureName == "Tsg.NaturalSound.Unified")
                    {
                        // Both natural sound forms require this program's Tsg.NaturalSound default
                        // to resolve. On pre-Dooku owners that default must also not be Off.
                        var derivationTerm = InternalGetDefFeatValNameForFeatWithName("Tsg.NaturalSound");
                        if (derivationTerm == null || (derivationTerm == "Off" && OwnerHI.Info.IsAtLeastDooku == false))
                        {
                            return null;
                        }
                    }
                    if (featureName == "Tsg.AmplitudeModulationAttenuation")
                    {
                        // The amplitude modulation feature needs the natural sound default to
                        // match on both ears. On pre-Dooku owners it appears only when that
                        // default is Off.
                        var derivationTerm = InternalGetDefFeatValNameForFeatWithName("Tsg.NaturalSound");
                        if (OwnerHI.OwnerHS.DifferentDefaultFeatureValuesForFeature(Index, "Tsg.NaturalSound"))
                        {
                            derivationTerm = null;
                        }
                        if (derivationTerm == null || (derivationTerm != "Off" && OwnerHI.Info.IsAtLeastDooku == false))
                        {
                            return null;
                        }
                    }
                    if (featureName == "Tsg.LowpassCutoffFrequency" || featureName == "Tsg.HighpassCutoffFrequency")
                    {
                        // BEWARE the first Tinn FD from lattice actually (could) decide whether cutoff and DiscreteToneWeight are enabled or not
                        var firstFD = GetFeatureDescriptorForFeatureWithName("Tsg.NaturalSound");
                        var lastFD = GetFeatureDescriptorForFeatureWithName("Tsg.AmplitudeModulationAttenuation");
                        // On Dooku or later the cutoff features need both the natural sound and
                        // the amplitude modulation descriptors. On older owners either one is
                        // enough.
                        if (OwnerHI.Info.IsAtLeastDooku)
                        {
                            if ((firstFD == null) || (lastFD == null))
                            {
                                return null;
                            }
                        }
                        else if((firstFD == null) && (lastFD == null))
                        {
                            return null;
                        }
                    }

                    advancedFeaturesCache.SetFeatureDescriptor(featureName, featureDescriptor);
                    return featureDescriptor;
                }
            }
            return null;
        }

        public bool AnyEnabledFeatures() {
            // Each helper asks the gate for every name in its list, so a true result means at
            // least one feature would actually be shown.
            return AnyEnabledSoundEnhancerFeatures() || AnyEnabledTinnitusManagerFeatures();
        }

        public bool AnyEnabledSoundEnhancerFeatures()
        {
            return AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer.Any(featureName => GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }

        public bool AnyEnabledHighLevelSoundEnhancerFeatures()
        {
            return AdvancedFeaturesGlobals.FeatureNamesHighLevelSoundEnhancer.Any(featureName => GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }
        #endregion

        #region TSG Pair Stuff
        bool tsgEnabled = DefaultTSGEnabled;
        [JsonProperty] public bool TSGEnabled {
            get { return tsgEnabled; }
            // Logs and stores only. No notification is raised, and cached descriptor lookups are
            // not cleared here.
            internal set
            {
                logger.Trace("{0}, {1}:SetTSGEnabled: {2}", Side, Index, value);

                tsgEnabled = value;
            }
        }
        #endregion
        #region TSG stuff
        public bool AnyEnabledTinnitusManagerFeatures()
        {
            return AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Any(featureName => GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }

        public bool RequiredNoiseWithSoundVariationTinnitusManagerFeaturesEnabled()
        {
            // Requires every listed name to resolve, unlike the Any checks.
            return AdvancedFeaturesGlobals.RequiredFeatureNamesForTinnitusManagerNoiseWithSoundVariation.All(featureName => GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }

        public bool RequiredNaturalSoundTinnitusManagerFeaturesEnabled()
        {
            return AdvancedFeaturesGlobals.RequiredFeatureNamesForTinnitusManagerNaturalSound.All(featureName => GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }

        public bool AnyEnabledHighLevelTinnitusManagerFeatures()
        {
            // True when either complete tinnitus mode is available.
            return RequiredNoiseWithSoundVariationTinnitusManagerFeaturesEnabled() || RequiredNaturalSoundTinnitusManagerFeaturesEnabled();
        }
        #endregion

        #region Current and Default feature management methods
        public int DeriveIndexOfSpeechFocusFeatureValue(string beamwidthLFVN, string bandsplitLFVN)
        {
            // An empty name on either side gives -1. Example: "ABWA Wide" with "Low" gives the
            // index of SF Wide Low, while "ABWA Wide" with any other bandsplit value gives SF Wide
            // Mild. SF Automatic and SF Narrow ignore the bandsplit value.
            if ((beamwidthLFVN != "") && (bandsplitLFVN != "")) {
                var fd = GetFeatureDescriptorForFeatureWithName("Speech.Focus");
                if (beamwidthLFVN == "ABWA Dynamic") {
                    return fd.GetIndexOfFeatureValueWithName("SF Automatic");
                }
                else if (beamwidthLFVN == "ABWA Narrow") {
                    return fd.GetIndexOfFeatureValueWithName("SF Narrow");
                }
                else if (beamwidthLFVN == "ABWA Medium") {
                    return fd.GetIndexOfFeatureValueWithName("SF Medium");
                }
                else if (beamwidthLFVN == "ABWA Wide") {
                    if (bandsplitLFVN == "Low") {
                        return fd.GetIndexOfFeatureValueWithName("SF Wide Low");
                    }
                    return fd.GetIndexOfFeatureValueWithName("SF Wide Mild");
                }
            }

            return -1;
        }

        public int DeriveIndexOfNaturalSoundUnifiedFeatureValue(string naturalSoundFVN)
        {
            // Converts the side-specific natural sound name to its unified name, then looks that
            // up in the Tsg.NaturalSound.Unified descriptor. An empty name gives -1.
            if (naturalSoundFVN != "")
            {
                var fVName = AdvancedFeaturesGlobals.DeriveNaturalSoundUnifiedFeatureValueNameFromNaturalSoundFeatureValueName(naturalSoundFVN);
                var fd = GetFeatureDescriptorForFeatureWithName("Tsg.NaturalSound.Unified");
                return fd.GetIndexOfFeatureValueWithName(fVName);
            }
            return -1;
        }

        public int GetIndexOfDefaultFeatureValueForFeatureWithName(string featureName)
        {
            var featureDescriptor = GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptor != null)
            {
                // Synthetic features have no slot of their own, so their index is derived from the
                // default value names of their source features.
                if(featureDescriptor.Name == "Speech.Focus")
                {
                    var beamwidthLFVN = GetDefaultFeatureValueNameForFeatureWithName("Directionality.BeamwidthLevel");
                    var bandsplitLFVN = GetDefaultFeatureValueNameForFeatureWithName("Directionality.BandsplitLevel");
                    return DeriveIndexOfSpeechFocusFeatureValue(beamwidthLFVN, bandsplitLFVN);
                }
                if (featureDescriptor.Name == "Tsg.NaturalSound.Unified")
                {
                    var naturalSoundFVN = GetDefaultFeatureValueNameForFeatureWithName("Tsg.NaturalSound");
                    return DeriveIndexOfNaturalSoundUnifiedFeatureValue(naturalSoundFVN);
                }
                // A normal descriptor reads its default command id from its own slot and turns it
                // into a value position.
                if (featureDescriptor.IndexInStandardFeatures != -1)
                {
                    var commandId = defaultStandardFeatures[featureDescriptor.IndexInStandardFeatures];
                    return featureDescriptor.GetIndexOfFeatureValueWithCommandId(commandId);
                }
                
                if (OwnerHI?.OwnerHS == null)
                {
                    return -1;
                }
                var hi =
                    OwnerHI.OwnerHS.GetHearingInstrumentForSide((Side == HearingInstrumentSide.Right)
                        ? HearingInstrumentSide.Left
                        : HearingInstrumentSide.Right) as HearingInstrument;
                // A slot of -1 means a tinnitus descriptor borrowed from the other ear. Its
                // default is read from that ear's program, which must be in use.
                if (hi?.GetProgramForIndex(Index) is not Program otherProgram || !hi.IsInUse) {
                    return -1;
                }
                var otherFD = otherProgram.GetFeatureDescriptorForFeatureWithName(featureName);
                if (otherFD == null) {
                    return -1;
                }

                var otherCommandId = otherProgram.defaultStandardFeatures[otherFD.IndexInStandardFeatures];
                // The other ear's natural sound value is side-specific. It is converted to the
                // unified name and back using this program's Side, and the command id for that
                // name is looked up in the other ear's descriptor.
                if (featureName == "Tsg.NaturalSound") {
                    var lfvn = otherFD.GetNameForFeatureValueWithCommandId(otherCommandId);
                    lfvn = AdvancedFeaturesGlobals.DeriveNaturalSoundFeatureValueNameFromNaturalSoundUnifiedFeatureValueName(
                        AdvancedFeaturesGlobals.DeriveNaturalSoundUnifiedFeatureValueNameFromNaturalSoundFeatureValueName(lfvn), Side);
                    otherCommandId = otherFD.GetCommandIdForFeatureValueWithName(lfvn);
                }
                return otherFD.GetIndexOfFeatureValueWithCommandId(otherCommandId);
            }

            return -1;
        }

        public string GetDefaultFeatureValueNameForFeatureWithName(string featureName)
        {
            var featureDescriptor = GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptor != null)
            {
                // Returns null when the feature is hidden by the gate or its value position cannot
                // be found.
                var featureValueIndex = GetIndexOfDefaultFeatureValueForFeatureWithName(featureName);
                if (featureValueIndex != -1)
                {
					return featureDescriptor.GetNameForFeatureValueWithIndex(featureValueIndex);
                }
            }
            return null;
        }

        public int GetIndexOfCurrentFeatureValueForFeatureWithName(string featureName)
        {
            var featureDescriptor = GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptor != null)
            {
                // Same flow as the default reader, but it reads standardFeatures, the current
                // values, on this ear or the other.
                if(featureDescriptor.Name == "Speech.Focus"){
                    var beamwidthLFVN = GetCurrentFeatureValueNameForFeatureWithName("Directionality.BeamwidthLevel");
                    var bandsplitLFVN = GetCurrentFeatureValueNameForFeatureWithName("Directionality.BandsplitLevel");
                    return DeriveIndexOfSpeechFocusFeatureValue(beamwidthLFVN, bandsplitLFVN);
                }
                if (featureDescriptor.Name == "Tsg.NaturalSound.Unified")
                {
                    var naturalSoundFVN = GetCurrentFeatureValueNameForFeatureWithName("Tsg.NaturalSound");
                    return DeriveIndexOfNaturalSoundUnifiedFeatureValue(naturalSoundFVN);
                }
                if (featureDescriptor.IndexInStandardFeatures != -1)
                {
                    var commandId = standardFeatures[featureDescriptor.IndexInStandardFeatures];
                    return featureDescriptor.GetIndexOfFeatureValueWithCommandId(commandId);
                }
                
                if (OwnerHI?.OwnerHS == null)
                {
                    return -1;
                }
                var hi = OwnerHI.OwnerHS.GetHearingInstrumentForSide((Side == HearingInstrumentSide.Right) ? HearingInstrumentSide.Left : HearingInstrumentSide.Right) as HearingInstrument;
                if (hi?.GetProgramForIndex(Index) is not Program otherProgram || !hi.IsInUse) {
                    return -1;
                }
                var otherFD = otherProgram.GetFeatureDescriptorForFeatureWithName(featureName);
                if (otherFD == null) {
                    return -1;
                }

                var otherCommandId = otherProgram.standardFeatures[otherFD.IndexInStandardFeatures];
                if (featureName == "Tsg.NaturalSound") {
                    var lfvn = otherFD.GetNameForFeatureValueWithCommandId(otherCommandId);
                    lfvn = AdvancedFeaturesGlobals.DeriveNaturalSoundFeatureValueNameFromNaturalSoundUnifiedFeatureValueName(
                        AdvancedFeaturesGlobals.DeriveNaturalSoundUnifiedFeatureValueNameFromNaturalSoundFeatureValueName(lfvn), Side);
                    otherCommandId = otherFD.GetCommandIdForFeatureValueWithName(lfvn);
                }
                return otherFD.GetIndexOfFeatureValueWithCommandId(otherCommandId);
            }
            return -1;
        }

        public string GetCurrentFeatureValueNameForFeatureWithName(string featureName)
        {
            var featureDescriptor = GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptor != null)
            {
                // Returns null when the feature is hidden or its current value position cannot be
                // found.
                var featureValueIndex = GetIndexOfCurrentFeatureValueForFeatureWithName(featureName);
                if (featureValueIndex != -1)
                {
					return featureDescriptor.GetNameForFeatureValueWithIndex(featureValueIndex);
                }
            }
            return null;
        }

        void SetStandardFeaturesCommandId(byte commandId, FeatureDescriptor featureDescriptor)
        {
            // Writes only when the descriptor has a slot, current features exist and that slot is
            // not disabled. Otherwise the call does nothing, including for borrowed tinnitus
            // descriptors. The edit is made on a Clone() and assigned through the property, so the
            // current-feature events fire.
            if (featureDescriptor.IndexInStandardFeatures != -1 && standardFeatures != null && standardFeatures[featureDescriptor.IndexInStandardFeatures] != StandardFeatures.StandardFeatureDisabled)
            {
                var newStandardFeatures = standardFeatures.Clone();
                newStandardFeatures[featureDescriptor.IndexInStandardFeatures] = commandId;
                this.StandardFeatures = newStandardFeatures;   // Force a StandardFeatures invalidation (with cache refresh)
            }
        }

        void SetCurrentSpeechFocusToFeatureValueWithIndex(FeatureDescriptor featureDescriptor, int featureValueIndex, bool playMelody=true)
        {
            var lfvn = featureDescriptor.GetNameForFeatureValueWithIndex(featureValueIndex);
            if (lfvn != null)
            {
                var bwlFD = GetFeatureDescriptorForFeatureWithName("Directionality.BeamwidthLevel");
                var bslFD = GetFeatureDescriptorForFeatureWithName("Directionality.BandsplitLevel");
                var bwlSFC = StandardFeatures.StandardFeatureDisabled;
                var bslSFC = StandardFeatures.StandardFeatureDisabled;
                // Maps each Speech.Focus value back to a beamwidth and bandsplit pair. SF
                // Automatic writes Dynamic with Medium, although reading treats Dynamic as
                // Automatic with any bandsplit. An unrecognised name leaves both command ids as
                // StandardFeatureDisabled.
                if (lfvn == "SF Automatic") {
                    bwlSFC = bwlFD.GetCommandIdForFeatureValueWithName("ABWA Dynamic");
                    bslSFC = bslFD.GetCommandIdForFeatureValueWithName("Medium");
                }
                else if (lfvn == "SF Narrow") {
                    bwlSFC = bwlFD.GetCommandIdForFeatureValueWithName("ABWA Narrow");
                    bslSFC = bslFD.GetCommandIdForFeatureValueWithName("High");
                }
                else if (lfvn == "SF Medium") {
                    bwlSFC = bwlFD.GetCommandIdForFeatureValueWithName("ABWA Medium");
                    bslSFC = bslFD.GetCommandIdForFeatureValueWithName("Medium");
                }
                else if (lfvn == "SF Wide Mild") {
                    bwlSFC = bwlFD.GetCommandIdForFeatureValueWithName("ABWA Wide");
                    bslSFC = bslFD.GetCommandIdForFeatureValueWithName("Mild");
                }
                else if (lfvn == "SF Wide Low") {
                    bwlSFC = bwlFD.GetCommandIdForFeatureValueWithName("ABWA Wide");
                    bslSFC = bslFD.GetCommandIdForFeatureValueWithName("Low");
                }

                // Beamwidth is written before bandsplit, so two current-feature events fire. The
                // melody is requested once, after both writes.
                SetStandardFeaturesCommandId(bwlSFC, bwlFD);
                SetStandardFeaturesCommandId(bslSFC, bslFD);

                if (playMelody && OwnerHI != null)
                {
                    OwnerHI.Melody = HearingInstrumentMelody.VolumeChange;
                }
            }
        }

        void SetCurrentNaturalSoundUnifiedToFeatureValueWithIndex(FeatureDescriptor featureDescriptor, int featureValueIndex, bool playMelody = true)
        {
            var lfvn = featureDescriptor.GetNameForFeatureValueWithIndex(featureValueIndex);
            if (lfvn != null)
            {
                var natSoundsFD = GetFeatureDescriptorForFeatureWithName("Tsg.NaturalSound");
                var natSoundsSFC = StandardFeatures.StandardFeatureDisabled;
                // Off maps directly to the Off command id. Any other unified value is turned into
                // this side's specific natural sound name before its command id is looked up.
                if (lfvn == "Off")
                {
                    natSoundsSFC = natSoundsFD.GetCommandIdForFeatureValueWithName("Off");
                }
                else
                {
                    if (GetCurrentFeatureValueNameForFeatureWithName("Tsg.NaturalSound.Unified") == "Off")
                    {
                        var aLowpassCutoffFrequency = GetDefaultFeatureValueNameForFeatureWithName("Tsg.LowpassCutoffFrequency");
                        var aHighpassCutoffFrequency = GetDefaultFeatureValueNameForFeatureWithName("Tsg.HighpassCutoffFrequency");
                    }
                    var commandLFVN = AdvancedFeaturesGlobals.DeriveNaturalSoundFeatureValueNameFromNaturalSoundUnifiedFeatureValueName(lfvn, Side);
                    natSoundsSFC = natSoundsFD.GetCommandIdForFeatureValueWithName(commandLFVN);
                }
                // Only the Tsg.NaturalSound slot is written. The unified descriptor has no slot of
                // its own.
                SetStandardFeaturesCommandId(natSoundsSFC, natSoundsFD);

                if (playMelody && OwnerHI != null)
                {
                    OwnerHI.Melody = HearingInstrumentMelody.VolumeChange;
                }
            }
        }

        void PreventInvalidCutoffFrequencyCombinations(FeatureDescriptor featureDescriptor, int featureValueIndex)
        {
            // Runs after the cutoff write, so it compares the new value with the other cutoff's
            // current value. Lowpass Off with highpass Off moves highpass to 500Hz. Both at 2000Hz
            // moves highpass to 1500Hz.
            if (featureDescriptor.Name == "Tsg.LowpassCutoffFrequency")
            {
                var newLowpassLFVN = featureDescriptor.FeatureValueDescriptors[featureValueIndex].Name;
                var currentHighpassLFVN = GetCurrentFeatureValueNameForFeatureWithName("Tsg.HighpassCutoffFrequency");
                if (currentHighpassLFVN != null)
                {
                    if ((newLowpassLFVN == "Off") && (currentHighpassLFVN == "Off"))
                    {
                        SetCurrentFeatureValueForFeatureWithName("Tsg.HighpassCutoffFrequency", "500Hz", false);
                    } 
                    else if ((newLowpassLFVN == "2000Hz") && (currentHighpassLFVN == "2000Hz"))
                    {
                        SetCurrentFeatureValueForFeatureWithName("Tsg.HighpassCutoffFrequency", "1500Hz", false);
                    }
                }
            }
            else if (featureDescriptor.Name == "Tsg.HighpassCutoffFrequency")
            {
                var currentLowpassLFVN = GetCurrentFeatureValueNameForFeatureWithName("Tsg.LowpassCutoffFrequency");
                var newHighpassLFVN = featureDescriptor.FeatureValueDescriptors[featureValueIndex].Name;
                if (currentLowpassLFVN != null)
                {
                    // When highpass changes, lowpass Off with highpass Off moves lowpass to 8000Hz
                    // for Dooku gain info and to 6000Hz otherwise. Both at 2000Hz moves lowpass to
                    // 3000Hz. These corrections run without a melody and pass through this check
                    // once more, where the new pair matches no rule, so the recursion stops.
                    if ((currentLowpassLFVN == "Off") && (newHighpassLFVN == "Off"))
                    {
                        if (OwnerHI.GainInfo.IsDooku)
                        {
                            SetCurrentFeatureValueForFeatureWithName("Tsg.LowpassCutoffFrequency", "8000Hz", false);
                        }
                        else
                        {
                            SetCurrentFeatureValueForFeatureWithName("Tsg.LowpassCutoffFrequency", "6000Hz", false);
                        }
                    }
                    else if ((currentLowpassLFVN == "2000Hz") && (newHighpassLFVN == "2000Hz"))
                    {
                        SetCurrentFeatureValueForFeatureWithName("Tsg.LowpassCutoffFrequency", "3000Hz", false);
                    }
                }
            }
        }

        public void SetCurrentFeatureValueToFeatureValueWithIndex(string featureName, int featureValueIndex, bool playMelody = true)
        {
            logger.Trace("{0}, {1}:SetCurrentFeatureValueToFeatureValueWithIndex FeatureName: {2} FeatureValueIndex: {3} PlayMelody: {4}", Side, Index, featureName, featureValueIndex, playMelody);

            var featureDescriptor = GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptor != null)
            {
                // Synthetic features go to their own writers. Every other feature writes the
                // value's command id into its own slot.
                if (featureDescriptor.Name == "Speech.Focus")
                {
                    SetCurrentSpeechFocusToFeatureValueWithIndex(featureDescriptor, featureValueIndex, playMelody);
                }
                else if (featureDescriptor.Name == "Tsg.NaturalSound.Unified")
                {
                    SetCurrentNaturalSoundUnifiedToFeatureValueWithIndex(featureDescriptor, featureValueIndex, playMelody);
                }
                else
                {
                    var commandId = featureDescriptor.GetCommandIdForFeatureValueWithIndex(featureValueIndex);
                    SetStandardFeaturesCommandId(commandId, featureDescriptor);

                    if (featureDescriptor.Name == "Tsg.LowpassCutoffFrequency" || featureDescriptor.Name == "Tsg.HighpassCutoffFrequency")
                    {
                        PreventInvalidCutoffFrequencyCombinations(featureDescriptor, featureValueIndex);
                    }

                    // The melody is requested after the write and after any cutoff correction.
                    if (playMelody && OwnerHI != null)
                    {
                        OwnerHI.Melody = HearingInstrumentMelody.VolumeChange;
                    }
                }
            }
        }

        public void SetCurrentFeatureValueForFeatureWithName(string featureName, string featureValueName, bool playMelody = true) {
            logger.Trace("{0}, {1}:SetCurrentFeatureValueForFeatureWithName FeatureName: {2} FeatureValueName: {3} PlayMelody: {4}",
                Side, Index, featureName, featureValueName, playMelody);

            var featureDescriptor = GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptor != null) {
                // A feature value name that the descriptor does not know is ignored without any
                // change.
                var featureValueIndex = featureDescriptor.GetIndexOfFeatureValueWithName(featureValueName);
                if (featureValueIndex != -1) {
                    SetCurrentFeatureValueToFeatureValueWithIndex(featureName, featureValueIndex, playMelody);
                }
            }
        }

        static List<string> CreateFeatureNamesAll()
        {
            // Sound enhancer names come first, then tinnitus names. Duplicates are kept.
            var featureNamesAll = new List<string>();
            foreach (var featureName in AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer)
            {
                featureNamesAll.Add(featureName);
            }
            foreach (var featureName in AdvancedFeaturesGlobals.FeatureNamesTinnitusManager)
            {
                featureNamesAll.Add(featureName);
            }
            return featureNamesAll;
        }

        bool AnyChangedFeaturesInFeatureSet(IReadOnlyList<string> featureNames)
        {
            var result = false;
            foreach (var featureName in featureNames)
            {
                var defaultLFVN = GetDefaultFeatureValueNameForFeatureWithName(featureName);
                var currentLFVN = GetCurrentFeatureValueNameForFeatureWithName(featureName);
                // Stops at the first feature whose default and current names both resolve and
                // differ. A feature for which either name resolves to null is not counted as
                // changed.
                if (defaultLFVN != null && currentLFVN != null && currentLFVN != defaultLFVN)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        public bool AnyChangedFeatures()
        {
            return AnyChangedFeaturesInFeatureSet(CreateFeatureNamesAll());
        }

        public bool AnyChangedSoundEnhancerFeatures()
        {
            return AnyChangedFeaturesInFeatureSet(AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer);
        }

        public bool AnyChangedTinnitusManagerFeatures()
        {
            return AnyChangedFeaturesInFeatureSet(AdvancedFeaturesGlobals.FeatureNamesTinnitusManager);
        }

        void ResetFeatureSet(IReadOnlyList<string> featureNames, bool playMelody)
        {
            var soundEnhancersFeatureChanged = false;
            var tinnitusManagerFeatureChanged = false;

            foreach(var featureName in featureNames)
            {
                var defaultLFVN = GetDefaultFeatureValueNameForFeatureWithName(featureName);
                var currentLFVN = GetCurrentFeatureValueNameForFeatureWithName(featureName);
                // Each changed feature is reset through the normal setter without a melody. A
                // cutoff reset can therefore trigger the cutoff correction. Current names are read
                // afresh on each pass.
                if (defaultLFVN != null && currentLFVN != null && currentLFVN != defaultLFVN)
                {
                    soundEnhancersFeatureChanged |= AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer.Contains(featureName);
                    tinnitusManagerFeatureChanged |= AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains(featureName);
                    SetCurrentFeatureValueForFeatureWithName(featureName, defaultLFVN, false);
                }
            }

            // Tinnitus changes count toward the single closing melody only when this program has
            // TSG enabled.
            var tsg = TSGEnabled && tinnitusManagerFeatureChanged;
            var anyFeatureChanged = soundEnhancersFeatureChanged || tsg;
            if ( playMelody && anyFeatureChanged && OwnerHI != null)
            {
                OwnerHI.Melody = HearingInstrumentMelody.VolumeChange;
            }
        }

        public void ResetAllFeatures(bool playMelody = true)
        {
            logger.Trace("{0}, {1}:ResetAllFeatures PlayMelody: {2}", Side, Index, playMelody);

            ResetFeatureSet(CreateFeatureNamesAll(), playMelody);
        }

        public void ResetSoundEnhancerFeatures(bool playMelody = true)
        {
            logger.Trace("{0}, {1}:ResetSoundEnhancerFeatures PlayMelody: {2}", Side, Index, playMelody);

            ResetFeatureSet(AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer, playMelody);
        }

        public void ResetTinnitusManagerFeatures(bool playMelody = true)
        {
            logger.Trace("{0}, {1}:ResetTinnitusManagerFeatures PlayMelody: {2}", Side, Index, playMelody);

            ResetFeatureSet(AdvancedFeaturesGlobals.FeatureNamesTinnitusManager, playMelody);
        }
        #endregion

        #region Reapply standard features (used to align program for new fitting within a context) methods
        internal void ReapplyStandardFeatures() {
            logger.Trace("{0}, {1}:ReapplyStandardFeatures", Side, Index);

            // Only manual programs are reapplied, and standardFeatures must be set. The current
            // features are compared with a StandardFeatures.Default of the same slot count. If
            // they differ, the getter's clone is assigned back through the setter while
            // OngoingStandardFeaturesReapply is true.
            if (IsManualProgram) {
                var dummyDefaultStandardFeatures = Model.StandardFeatures.Default(standardFeatures.NbOfStandardFeatures);
                var currentStandardFeatures = StandardFeatures;
                if(currentStandardFeatures != dummyDefaultStandardFeatures) {
                    OngoingStandardFeaturesReapply = true;
                    StandardFeatures = currentStandardFeatures;
                    OngoingStandardFeaturesReapply = false;
                }
                else {
                    logger.Trace(" - Ignored (as all standard features are disabled)");
                }
            }
            else {
                logger.Trace(" - Ignored (as program is not a manual program)");
            }
        }
        #endregion

        #region Demo mode methods
        public void SetCategory(ProgramCategory category) {
            // Outside demo mode this call and SetIsAvailable do nothing. Inside it they go through
            // the internal setters, including their notifications.
            if (OwnerHI != null &&  OwnerHI.IsInDemoMode()) {
                Category = category;
            }
        }

        public void SetIsAvailable(bool isAvailable) {
            if (OwnerHI != null && OwnerHI.IsInDemoMode()) {
                IsAvailable = isAvailable;
            }
        }

        public void SetFeatureDescriptors(List<FeatureDescriptor> featureDescriptorList)
        {
            // Replaces the list reference itself. The lookup cache is not cleared.
            featureDescriptors = featureDescriptorList;
        }

        public void SetDefaultStandardFeatures(byte[] bleStandardFeatures)
        {
            // Builds the defaults from raw BLE bytes. Unlike the property setter, it does not
            // rebuild descriptors, clear the cache or fire events. The next method does the same
            // for the current values.
            defaultStandardFeatures = new StandardFeatures(new StandardFeaturesBLE(bleStandardFeatures));
        }

        public void SetStandardFeatures(byte[] bleStandardFeatures)
        {
            standardFeatures = new StandardFeatures(new StandardFeaturesBLE(bleStandardFeatures));
        }

        #endregion Demo mode methods
        #region Log
        /// <summary>
        /// One logger shared by all Program instances. Every trace line begins with Side and Index.
        /// </summary>
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<Program>();
        #endregion Log
    }
}
