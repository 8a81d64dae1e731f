using Common;
using Common.Logging;
using Model.Configuration;
using Newtonsoft.Json;
using Persistence;
using CyveZo.App.HI;
using CyveZo.App.HI.BaseTypes;
using CyveZo.App.Tracing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Model
{
    public class HearingSystem : NotifyPropertyChangedBase, IHearingSystem
    {
        #region XML Serialization

        [JsonProperty]
        // Although hiLeft and hiRight appear unused there are implicitly accessed by Json's reflection.
        private HearingInstrument hiLeft;
        [JsonProperty]
        private HearingInstrument hiRight;
        #endregion

        /// <summary>
        /// Raised only when the evaluated configuration differs from the last one announced. Forget
        /// and foreign-instrument handling announce None.
        /// </summary>
        public event HearingSystemConfigurationChanged HearingSystemConfigurationChanged;
        public event HearingSystemFittingChanged HearingSystemFittingChanged;

        public HearingSystem(bool demoMode, string demoModeConfigurationJSON = "")
        {
            // Singleton.Get returns a Task, and this constructor blocks on each one. The
            // persistence manager must be set before the instruments are created, because
            // CreateHearingInstrument reads the lock-in UUIDs from it.
            var task = Common.Singleton.Get<ITracer>();
            task.Wait();
            _tracer = task.Result;
            logger.Debug("HearingSystem Constructor DemoMode: {0}", demoMode);
            persistenceManager = Common.Singleton.Get<IPersistenceManager>().Result;
            _configurationManager = Common.Singleton.Get<ConfigurationManager>().Result;
            
            // This must be assigned before CreateHearingInstrument runs, because that method reads
            // it.
            this.demoModeConfigurationJSON = demoModeConfigurationJSON;
            this.hiLeft = CreateHearingInstrument(HearingInstrumentSide.Left, demoMode);
            this.hiRight = CreateHearingInstrument(HearingInstrumentSide.Right, demoMode);
            // Handlers are attached only after both sides exist. Attaching casts each entry to
            // HearingInstrument.
            AttachHearingInstruments(HearingInstruments);
            // This snapshot is the baseline. The configuration events fire only when a later
            // evaluation differs from it.
            oldHearingSystemConfiguration = GetHearingSystemConfiguration();
        }


        // JsonConstructorAttribute causes deserialization from persistence to call it.
        [JsonConstructor]
        public HearingSystem(int dummy)
        {
            // Sets fields to default values.
            logger.Debug("HearingSystem JsonConstructor");
            dummy = dummy;
        }

        
        ~HearingSystem()
        {
            // Runs on the finalizer thread and removes this object's handlers from both
            // instruments and their programs.
            DetachHearingInstruments(HearingInstruments);
        }

        /// <summary>
        /// Reference to the Hearing Model that owns the HearingSystem
        /// </summary>
        /// <remarks>Json deserialization can not handle references so we mark it Ignore.
        /// When a HearingModel is deserialised its constructor will create the OC PlatformBinding
        /// and Hearing instrument checker.
        /// These are then assigned to this.  Specifically we cannot have this assigned when in 
        /// hearingModel.ApplyOverrides() as HearingModels can reference eachother and we will get
        /// an StackOverflow</remarks>
        [JsonIgnore]
        internal IHearingModel OwnerHM
        { get; set; }
        
        [JsonIgnore]
        public IReadOnlyList<IHearingInstrument> HearingInstruments => new List<IHearingInstrument> { this.HILeft, this.HIRight };
        
        [JsonIgnore]
        public IHearingInstrument HILeft
        { get { return this.hiLeft; } }
        
        [JsonIgnore]
        public IHearingInstrument HIRight
        {   get { return this.hiRight; } }
        
        public async Task ApplySnapshot(HearingInstrumentSnapshot snapshot)
        {
            // Apply program change first if any such contents since this may contain gain handle groups
            // which will overwrite contents of snapshot.GainInfoContents
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.Program))
            {
                // All paired instruments change program concurrently. The snapshot phase only
                // starts after every program change has completed.
                await Task.WhenAll(GetPairedHearingInstruments().Select(e => (e as HearingInstrument).ApplyProgramChange(snapshot)));
            }

            await Task.WhenAll(GetPairedHearingInstruments().Select(e => (e as HearingInstrument).ApplySnapshot(snapshot)));
        }

        public HearingSystemConfiguration GetHearingSystemConfiguration() 
        {
            if (HILeft.IsInUse && HIRight.IsInUse)
                return HearingSystemConfiguration.Binaural;
            else if (this.HILeft.IsInUse)
                return HearingSystemConfiguration.MonauralLeft;
            else if (HIRight.IsInUse)
                return HearingSystemConfiguration.MonauralRight;
            else
                return HearingSystemConfiguration.None;
        }

        /// <summary>
        /// Gets a list of any Hearing Instrument UUIDs part of the HearingSystemConfiguration.  This has replaced a chek of HS configuration (Binaural)
        /// as we should check the UUIDs for forget HS only.  When we change HS configuration with a single HI then the state of #of HIs is binaural
        /// even though there is only a single HI part of the configuration.  As we need the stored UUIDs for the forget HS we need to know if any are missing.
        /// </summary>
        /// <returns></returns>
        internal List<string> GetHearingSystemConfigurationUUIDs()
        {
            List<string> hsConfigUUIDs = new List<string>();
            string lockedInLeftInstrumentUUID = persistenceManager.LockInLeftInstrument();
            // Null and this fixed UUID are skipped. An empty string is still added.
            if (lockedInLeftInstrumentUUID != null && lockedInLeftInstrumentUUID != "12345678-1234-1234-1234-FFFFFFFFFFFF")
                hsConfigUUIDs.Add(lockedInLeftInstrumentUUID);
            string lockedInRightInstrumentUUID = persistenceManager.LockInRightInstrument();
            if (lockedInRightInstrumentUUID != null && lockedInRightInstrumentUUID != "12345678-1234-1234-1234-FFFFFFFFFFFF")
                hsConfigUUIDs.Add(lockedInRightInstrumentUUID);
            return hsConfigUUIDs;
        }

        /// <summary>
        /// Remove the hearing system configuration from persistence.
        /// Note: This method is only intended for technical support and should not be called by a normal workflow.
        /// </summary>
        public void ForgetHearingSystemConfiguration()
        {
            logger.Trace("ForgetHearingSystemConfiguration");

            // In demo mode this method does nothing.
            if (!IsDemoMode())
            {
                foreach (var hearinginstrument in this.HearingInstruments) 
                {
                    var hi = hearinginstrument as HearingInstrument;
                    hi.Reset();
                }

                // The event fires only if a configuration was actually reported before.
                if (oldHearingSystemConfiguration != HearingSystemConfiguration.None)
                {
                    oldHearingSystemConfiguration = HearingSystemConfiguration.None;
                    this.HearingSystemConfigurationChanged?.Invoke(HearingSystemConfiguration.None);
                }
            }
        }

        public IHearingInstrument GetHearingInstrumentForSide(HearingInstrumentSide side)
        {
            // Any side other than Left yields the right instrument.
            return (side == HearingInstrumentSide.Left) ? hiLeft : hiRight;
        }

        public IHearingInstrument GetHearingInstrumentWithHIID(byte[] hiid)
        {
            // An HIID must be exactly 20 bytes. The result is null if neither instrument matches,
            // and the left is checked first.
            if (   hiid == null
                || hiid.Length != 20)
            {
                throw new System.ArgumentException();
            }

            return this.HearingInstruments.FirstOrDefault((hi) => HearingInstrumentInfo.CompareHIIDs(hi.Info.HIID, hiid));
        }

        public bool AnyPairedHearingInstruments()
        {
            // Any state other than NotUsed counts as paired, Connecting and Connected included.
            return this.HearingInstruments.Any((hi) => (hi.State != HearingInstrumentState.NotUsed));
        }

        public bool AnyConnectingHearingInstruments()
        {
            return this.HearingInstruments.Any((hi) => (hi.State == HearingInstrumentState.Connecting));
        }

        public bool AnyConnectedHearingInstruments()
        {
            return HearingInstruments.Any((hi) => (hi.State == HearingInstrumentState.Connected));
        }

        /// <summary>
        /// All Connected HIs is no longer sufficient to identify HIs on and in the charger.
        /// </summary>
        /// <returns></returns>
        public bool IsHIsCharging()
        {
            // Both entries are checked, including a side that is not in use.
            return this.HearingInstruments.All((hi) => (hi.BatteryChargingSupported && hi.BatteryChargingState == HIBatteryChargingState.Charging));
        }

        public bool IsAnyHIsCharging()
        {
            return this.HearingInstruments.Any((hi) => (hi.BatteryChargingSupported && hi.BatteryChargingState == HIBatteryChargingState.Charging));
        }


        /// <summary>
        /// Check if any of the HIs in the HS is/are OTC
        /// </summary>
        /// <returns></returns>
        public bool AnyInstrumentsOTC()
        {
            return HearingInstruments.Any((hi) => (hi.Info.IsOTC));
        }

        public bool HearingSystemFullyConnected()
        {
            HearingSystemConfiguration hsConfig = GetHearingSystemConfiguration();
            if (hsConfig== HearingSystemConfiguration.None)
                return false;
            else if (hsConfig == HearingSystemConfiguration.Binaural) 
            {
                return this.HearingInstruments.All((hi) => (hi.State == HearingInstrumentState.Connected));
            }
            else if (hsConfig == HearingSystemConfiguration.MonauralLeft) 
            {
                // A monaural system is only fully connected if the unused side is NotUsed, not
                // merely disconnected.
                return (this.hiLeft.State == HearingInstrumentState.Connected && this.hiRight.State == HearingInstrumentState.NotUsed);
            }
            else
            {
                return (this.hiLeft.State == HearingInstrumentState.NotUsed && this.hiRight.State == HearingInstrumentState.Connected);
            }
        }

        public IHearingInstrument GetPairedHearingInstrument()
        {
            return HearingInstruments.FirstOrDefault((hi) => (hi.State != HearingInstrumentState.NotUsed));
        }

        public IReadOnlyList<IHearingInstrument> GetPairedHearingInstruments()
        {
            return this.HearingInstruments.Where((hearingInstrument) => (hearingInstrument.State != HearingInstrumentState.NotUsed)).ToList();
        }

        public IHearingInstrument GetConnectedHearingInstrument()
        {
            return this.HearingInstruments.FirstOrDefault((hi) => (hi.State == HearingInstrumentState.Connected));
        }


        public IReadOnlyList<IHearingInstrument> GetConnectedHearingInstruments()
        {
            return this.HearingInstruments.Where((hearingInstrument) => (hearingInstrument.State == HearingInstrumentState.Connected)).ToList(); 
        }

        public IHearingInstrument GetHearingInstrumentWithBestAvailableState()
        {
            if (this.hiLeft.State == HearingInstrumentState.Connected && this.hiRight.State == HearingInstrumentState.Connected)
            {
                if (this.IsAnyHIsCharging())
                    return (this.hiLeft.BatteryChargingState != HIBatteryChargingState.Charging) ? this.hiLeft : this.hiRight;
                else
                    return (this.lastConnectedSide != HearingInstrumentSide.Right) ? this.hiRight : this.hiLeft;
            }
            else
                return (this.hiRight.State <= this.hiLeft.State) ? this.hiLeft : this.hiRight;
        }

        public HearingSystemBatterySetup GetHearingSystemBatterySetup()
        {
            HearingSystemBatterySetup hearingSystemBatterySetup = HearingSystemBatterySetup.NoBatteries;

            // Every instrument adds its flag, used or not. A mixed pair yields both the
            // RechargeableOnly and NonRechargeableOnly flags.
            foreach (var hearinginstrument in this.HearingInstruments)
            {
                var hi = hearinginstrument as HearingInstrument;
                if (hi.BatteryChargingSupported)
                    hearingSystemBatterySetup |= HearingSystemBatterySetup.RechargeableOnly;
                else
                    hearingSystemBatterySetup |= HearingSystemBatterySetup.NonRechargeableOnly;
            }

            return hearingSystemBatterySetup;
        }

        public bool AnyConnectedDevices()
        {
            return HearingInstruments.Any((hi) => (hi.IsDeviceConnected));
        }

        public bool AnyConnectivityIssues()
        {
            // The result is true when nothing is paired, or when any paired side is not yet
            // Connected. Only when every paired side is connected does it depend on a connected
            // instrument that has a device which is not connected.
            if (AnyPairedHearingInstruments())
            {
                if (!HearingInstruments.Any((hi) => (hi.State != HearingInstrumentState.NotUsed && hi.State != HearingInstrumentState.Connected)))
                    return HearingInstruments.Any((hi) => (hi.State == HearingInstrumentState.Connected && hi.HasDevice && !hi.IsDeviceConnected));
            }
            return true;
        }

        public bool AnyEmptyBatteries()
        {
            return HearingInstruments.Any((hi) => (hi.State == HearingInstrumentState.Connected && hi.BatteryLevel == 1));
        }

        public bool AnyLowBatteries()
        {
            // Only connected instruments are considered.
            return this.GetConnectedHearingInstruments().Any((x) => x != null && x.IsBatteryLevelLow);
        }

        public void SetSelectedProgramIndex(ProgramIndex programIndex, bool forceProgramChange = false)
        {
            string operationName = "HearingSystem.SetSelectedProgramIndex";
            _tracer.Log("ProgramChange", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " start");

            logger.Trace("SetSelectedProgramIndex: {0} ForceProgramChange: {1}", programIndex, forceProgramChange);

            foreach (var hearingInstrument in this.HearingInstruments)
            {
                // The auto-program check is made per instrument, so one side may change while the
                // other keeps its program. Unused instruments are included.
                if (!hearingInstrument.GetSelectedProgram().IsAutoProgram || forceProgramChange)
                {
                    hearingInstrument.SelectedProgramIndex = programIndex;
                }
            }

            _tracer.Log("ProgramChange", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " end");
        }


        public void SetProgramName(string programName, ProgramIndex programIndex)
        {
            logger.Trace("SetProgramName: {0} ProgramIndex: {1}", programName, programIndex);

            // Renaming requires the whole system to be connected, and only connected instruments
            // are renamed.
            if (this.HearingSystemFullyConnected())
            {
                foreach (var hearinginstrument in GetConnectedHearingInstruments())
                {
                    var hi = hearinginstrument as HearingInstrument;
                    hi.GetProgramForIndex(programIndex).Name = programName;
                }
            }
        }

        /// <summary>
        /// Check for misalignment, ie gain values for connected HIs are different.
        /// This is not necessarily an misalignment to be concerned about.
        /// For instance, there could be reasonable differences between the "level" gain values
        /// which we set to default during alignment.
        /// </summary>
        /// <returns></returns>
        public bool IsGainInfoMisaligned()
        {
            return GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural
                && HearingSystemFullyConnected() 
                && this.hiLeft.GainInfo != this.hiRight.GainInfo;
        }

        private DataPair<GainInfo> CreateAlignedGainInfo(GainInfo gainInfoLeft, GainInfo gainInfoRight)
        {
            // Both halves start as clones of the left values. Any field that is not aligned below,
            // such as Middle when only one side supports it, ends up on both sides with the left
            // value.
            DataPair<GainInfo> alignedGainInfo = new DataPair<GainInfo>(gainInfoLeft.Clone(), gainInfoLeft.Clone());
            // Bass and treble take the lower of the two gains. For example, left bass 3 and right
            // bass -2 gives -2 on both sides.
            alignedGainInfo.Left.Bass = alignedGainInfo.Right.Bass = Math.Min(gainInfoLeft.Bass, gainInfoRight.Bass);

            if (gainInfoLeft.MiddleSupported && gainInfoRight.MiddleSupported)
            {
                alignedGainInfo.Left.Middle = alignedGainInfo.Right.Middle = Math.Min(gainInfoLeft.Middle, gainInfoRight.Middle);
            }

            alignedGainInfo.Left.Treble = alignedGainInfo.Right.Treble = Math.Min(gainInfoLeft.Treble, gainInfoRight.Treble);

            if (gainInfoLeft.CutoffFrequencySelectorSupported && gainInfoRight.CutoffFrequencySelectorSupported)
            {
                // Keep the left value unless it is the default, then use the right one.
                if (gainInfoLeft.CutoffFrequencySelector == GainInfo.CutoffFrequencySelectorType.Freq1500Hz)
                {
                    alignedGainInfo.Left.CutoffFrequencySelector = gainInfoRight.CutoffFrequencySelector;
                }
                alignedGainInfo.Right.CutoffFrequencySelector = alignedGainInfo.Left.CutoffFrequencySelector;
            }

            if (gainInfoLeft.CrossoverFrequencySelectorsSupported && gainInfoRight.CrossoverFrequencySelectorsSupported)
            {
                // Keep the left value unless it is the default, then use the right one.
                if (gainInfoLeft.CrossoverFrequencyLowSelector == GainInfo.CrossoverFrequencySelectorType.Freq1000Hz)
                {
                    alignedGainInfo.Left.CrossoverFrequencyLowSelector = gainInfoRight.CrossoverFrequencyLowSelector;
                }
                alignedGainInfo.Right.CrossoverFrequencyLowSelector = alignedGainInfo.Left.CrossoverFrequencyLowSelector;

                // Keep the left value unless it is the default, then use the right one.
                if (gainInfoLeft.CrossoverFrequencyHighSelector == GainInfo.CrossoverFrequencySelectorType.Freq3000Hz)
                {
                    alignedGainInfo.Left.CrossoverFrequencyHighSelector = gainInfoRight.CrossoverFrequencyHighSelector;
                }
                alignedGainInfo.Right.CrossoverFrequencyHighSelector = alignedGainInfo.Left.CrossoverFrequencyHighSelector;
            }

            if (gainInfoLeft.GainHandlesSupported && gainInfoRight.GainHandlesSupported)
            {
                // Only indices present on both sides are merged. Handles past the shorter count
                // keep the left values in both copies.
                for (int i = 0; i < Math.Min(gainInfoLeft.GainHandles.Count, gainInfoRight.GainHandles.Count); i++)
                {
                    // Keep the left value unless it is the default, then use the right one.
                    if (gainInfoLeft.GainHandles[i] == GainHandle.Default())
                    {
                        alignedGainInfo.Left.SetGainHandle(i, gainInfoRight.GainHandles[i]);
                    }
                    alignedGainInfo.Right.SetGainHandle(i, alignedGainInfo.Left.GainHandles[i]);
                }
            }

            return alignedGainInfo;
        }

        public void AlignGainInfo()
        {
            logger.Trace("AlignGainInfo");

            if (IsGainInfoMisaligned())
            {
                var newGainInfo = CreateAlignedGainInfo(this.hiLeft.GainInfo, this.hiRight.GainInfo);
                this.hiLeft.GainInfo = newGainInfo.Left;
                this.hiRight.GainInfo = newGainInfo.Right;
            }
            else
            {
                logger.Trace("Ignored (not misaligned)");
            }
        }

        /// <summary>
        /// Play a melody on a connected hearing instrument. This won't stop the melody already playing on the
        /// hearing instrument.
        /// </summary>
        /// <param name="melody">The melody to play.</param>
        /// <param name="limitToOneSide">If true, the melody is only played on one hearing instrument. This 
        /// saves battery power.</param>
        public void PlayMelody(HearingInstrumentMelody melody, bool limitToOneSide)
        {

            logger.Trace("HearingSystem PlayMelody: {0} LimitToOneSide: {1}", melody, limitToOneSide);
            
            if (melody == HearingInstrumentMelody.None)
            {
                //We should never see this.
                return;
            }

            // Instruments are visited left first, so with limitToOneSide a connected left
            // instrument is the one that plays.
            foreach (var hearingInstrument in this.GetConnectedHearingInstruments())
            {
                hearingInstrument.Melody = melody;

                //exit after we set one instrument.
                if (limitToOneSide)
                    return;
            }
        }

        private HearingInstrumentCheckerBase CreateHearingInstrumentChecker() 
        {
            // OwnerHM must be assigned before any supported-feature check runs. The factory task
            // is waited on synchronously.
            if (this.OwnerHM == null) 
            {
                throw new InvalidOperationException("Owner hearing model must be set during initialisation of hearing system");
            }
            var task = OwnerHM.HearingInstrumentCheckerFactory.CreateInstance();
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Sound enhancer supported in all hearing instruments.
        /// </summary>
        /// <returns></returns>
        internal bool IsSoundEnhancerSupported()
        {
            // An empty system reports the feature as unsupported. Otherwise every paired
            // instrument must support it.
            if (GetHearingSystemConfiguration() == HearingSystemConfiguration.None)
            {
                return false;
            }

            foreach (var hearingInstrument in GetPairedHearingInstruments())
            {
                // A new checker is created for each paired instrument.
                var checker = CreateHearingInstrumentChecker();
                checker.HearingInstrumentInfo = hearingInstrument.Info;
                if (!checker.IsSoundEnhancerSupported())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tinnitus manager supported in all hearing instruments.
        /// </summary>
        /// <returns></returns>
        internal bool IsTinnitusManagerSupported()
        {
            if (GetHearingSystemConfiguration() == HearingSystemConfiguration.None)
            {
                return false;
            }

            foreach (var hearingInstrument in GetPairedHearingInstruments())
            {
                var checker = CreateHearingInstrumentChecker();
                checker.HearingInstrumentInfo = hearingInstrument.Info;
                if (!checker.IsTinnitusManagerSupported())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check whether any of the feature default values associated with the specified program index are different for
        /// both hearing instruments. This method is used to determine whether we should show the difference
        /// screen for the advanced menu.
        /// </summary>
        /// <param name="programIndex">Program index for which to check for default feature value differences</param>
        /// <param name="featureName">Name of feature for which default feature values must be checked</param>
        /// <returns>Whether any of the feature default values are different</returns>
        internal bool DifferentDefaultFeatureValuesForFeature(ProgramIndex programIndex, string featureName)
        {
            // Only a binaural system can report a difference.
            if (GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural)
            {
                var programLeft = hiLeft.GetProgramForIndex(programIndex) as Program;
                var programRight = hiRight.GetProgramForIndex(programIndex) as Program;
                var defaultStandardFeaturesLeft = programLeft.DefaultStandardFeatures;
                var defaultStandardFeaturesRight = programRight.DefaultStandardFeatures;
                var standardFeaturesLeft = programLeft.StandardFeatures;
                var standardFeaturesRight = programRight.StandardFeatures;

                if (defaultStandardFeaturesLeft != null && defaultStandardFeaturesRight != null && standardFeaturesLeft != null && standardFeaturesRight != null)
                {
                    // advanced features always use the v1 interface, so we need to translate the unified name to the v1 name
                    if (featureName == "Tsg.NaturalSound.Unified")
                    {
                        featureName = "Tsg.NaturalSound";
                    }

                    var featureDescriptorLeft = programLeft.LookupFeatureDescriptor(featureName);
                    var featureDescriptorRight = programRight.LookupFeatureDescriptor(featureName);

                    // If neither side describes the feature, there is no difference.
                    if (featureDescriptorLeft == null && featureDescriptorRight == null)
                    {
                        return false;
                    }

                    if (AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer.Contains(featureName))
                    {
                        // For Sound Enhancer features, present on only one side counts as a
                        // difference. For Tinnitus Manager features it does not.
                        if (featureDescriptorLeft == null || featureDescriptorRight == null)
                        {
                            return true;
                        }
                    }

                    if (AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains(featureName))
                    {
                        if (featureDescriptorLeft == null || featureDescriptorRight == null)
                        {
                            return false;
                        }
                    }

                    var defaultStandardFeatureValueCommandIdLeft = defaultStandardFeaturesLeft[featureDescriptorLeft.IndexInStandardFeatures];
                    var defaultStandardFeatureValueCommandIdRight = defaultStandardFeaturesRight[featureDescriptorRight.IndexInStandardFeatures];

                    var standardFeatureValueCommandIdLeft = standardFeaturesLeft[featureDescriptorLeft.IndexInStandardFeatures];
                    var standardFeatureValueCommandIdRight = standardFeaturesRight[featureDescriptorRight.IndexInStandardFeatures];
                    // Values are compared only when none of the four is StandardFeatureDisabled.
                    if (defaultStandardFeatureValueCommandIdLeft != StandardFeatures.StandardFeatureDisabled && defaultStandardFeatureValueCommandIdRight != StandardFeatures.StandardFeatureDisabled && standardFeatureValueCommandIdLeft != StandardFeatures.StandardFeatureDisabled && standardFeatureValueCommandIdRight != StandardFeatures.StandardFeatureDisabled)
                    {
                        // for the natural sound feature, we need to compare the corresponding "Unified" feature values
                        // because they are the only ones to really depend on the environment
                        if (featureName == "Tsg.NaturalSound")
                        {
                            // Natural sound is compared through the unified value names derived
                            // from each side's default command id, not through the raw ids.
                            string featureValueNameLeft = featureDescriptorLeft.GetNameForFeatureValueWithCommandId(defaultStandardFeatureValueCommandIdLeft);
                            string featureValueNameRight = featureDescriptorRight.GetNameForFeatureValueWithCommandId(defaultStandardFeatureValueCommandIdRight);

                            string unifiedFeatureValueNameLeft = AdvancedFeaturesGlobals.DeriveNaturalSoundUnifiedFeatureValueNameFromNaturalSoundFeatureValueName(featureValueNameLeft);
                            string unifiedFeatureValueNameRight = AdvancedFeaturesGlobals.DeriveNaturalSoundUnifiedFeatureValueNameFromNaturalSoundFeatureValueName(featureValueNameRight);

                            if (unifiedFeatureValueNameLeft != unifiedFeatureValueNameRight)
                            {
                                return true;
                            }
                        }
                        else if (defaultStandardFeatureValueCommandIdLeft != defaultStandardFeatureValueCommandIdRight)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool AnyEnabledFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms((p) => p.AnyEnabledFeatures());
        }

        public bool AnyEnabledSoundEnhancerFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms((p) => p.AnyEnabledSoundEnhancerFeatures());
        }

        public bool AnyEnabledHighLevelSoundEnhancerFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms((p) => p.AnyEnabledHighLevelSoundEnhancerFeatures());
        }

        public bool AnyEnabledTinnitusManagerFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms((p) => p.AnyEnabledTinnitusManagerFeatures());
        }

        public bool AnyEnabledHighLevelTinnitusManagerFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms((p) => p.AnyEnabledHighLevelTinnitusManagerFeatures());
        }

        public bool IsFeatureEnabledForAnyStdFeaturesPrograms(string featureName)
        {
            return AnyStdFeaturesPrograms((p) => p.GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }

        public bool IsFeatureSupportedInBothInstruments(SupportedFeatures feature)
        {
            foreach (var hearingInstrument in HearingInstruments)
            {
                // Unused sides are skipped. With none paired the result is true. A paired side
                // with a null feature list fails the check.
                if (hearingInstrument.State != HearingInstrumentState.NotUsed)
                {
                    if (hearingInstrument.SupportedHIFeatures == null || !hearingInstrument.SupportedHIFeatures.Contains(feature))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HearingSystem>();
        /// <summary>
        /// When demo mode is active then we will add program names that coorespond with the UnifiedEnvironmentID
        /// for this hearing aid variant.  This will allow us to have auto programs etc without using the default program names.
        /// </summary>
        /// <param name="programs"></param>
        /// <param name="names"></param>
        private void ApplyProgramNames(IReadOnlyList<IProgram> programs, IList<string> names)
        {
            // Exactly 16 programs are renamed. programs must have at least 16 entries, and names
            // needs an entry at every index where the delegate gives no name. Otherwise indexing
            // throws ArgumentOutOfRangeException.
            for (int i = 0; i < 16; i++)
            {
                IProgram program = programs[i];
                string demoName = null;
                if (HearingModel.GetDemoModeProgramNameDeleg() != null)
                {
                    // The delegate is read again before the call. A non-null name from it wins,
                    // and names[i] is only evaluated when it returns null.
                    demoName = HearingModel.GetDemoModeProgramNameDeleg()((int)program.UnifiedEnvironmentId, program.AccessoryType);
                }
                program.Name = demoName ?? names[i];
            }
        }

        // ---------------------------------------------------------------------
        // Private and internal methods START
        // ---------------------------------------------------------------------


        private HearingInstrument CreateHearingInstrument(HearingInstrumentSide side, bool demoMode)
        {
            HearingInstrument hiRet = null;

            string lockInUUID;
            if (demoMode)
            {
                lockInUUID = (side == HearingInstrumentSide.Left) ? "12345678-1234-1234-1234-000000000000" : "12345678-1234-1234-1234-111111111111";
            }
            else
            {
                lockInUUID = (side == HearingInstrumentSide.Left) ? persistenceManager.LockInLeftInstrument() : persistenceManager.LockInRightInstrument();
            }
            // A null or empty lock-in UUID, or this fixed UUID, means there is no saved instrument
            // to load.
            if (!string.IsNullOrEmpty(lockInUUID) && (lockInUUID != "12345678-1234-1234-1234-FFFFFFFFFFFF"))
            {
                // construct from previous saved object
                var value = persistenceManager.GetUserSettingAsString(HearingModel.HearingInstrumentSettingName(lockInUUID));
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        // If deserialization throws, the error is logged and a fresh instrument is
                        // created below. A saved instrument that fails SanityCheck is also
                        // replaced.
                        hiRet = JsonConvert.DeserializeObject<HearingInstrument>(value);

                        // Don't print if we are in a demo mode as its contents can change under test.
                        if (!demoMode)
                        {
                            logger.Trace(value);
                        }

                        hiRet.OwnerHS = this;
                        if (hiRet.SanityCheck())
                        {
                            // A restored instrument starts as Paired. A fresh one keeps whatever
                            // state its constructor gives it.
                            hiRet.State = HearingInstrumentState.Paired;
                        }
                        else
                        {
                            logger.Trace("{0}: failed its sanity check !!!", side);
                            hiRet = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Exception when deserializing hearing instrument");
                    }
                }
            }
            if (hiRet == null)
            {
                hiRet = new HearingInstrument(side) { OwnerHS = this };
				
                if (demoMode && (!string.IsNullOrEmpty(demoModeConfigurationJSON)))
                {
                    // This blocks until the demo platform binding has attached the instrument.
                    var piTask = (new HIPlatformBindingDemo(demoModeConfigurationJSON)).AttachHearingInstrumentToHIPlatform(hiRet, null, false);
                    piTask.Wait();
					//Set demo uuid's to expect values so that adaptive loudness fittings for these demo uuid's
                    //will only be used in demo mode
                    hiRet.UUID = demoMode ? ((side == HearingInstrumentSide.Left) ? "12345678-1234-1234-1234-000000000000" : "12345678-1234-1234-1234-111111111111") : null;
                }
            }

            if (demoMode)
            {
                hiRet.State = HearingInstrumentState.Connected;
                hiRet.SetRSSI(-32);
                hiRet.BatteryLevel = 10;
                hiRet.BatteryChargingState = HIBatteryChargingState.NotCharging;
                hiRet.MixInState = HIMixInState.NoMixIn;
                hiRet.IsStreamingAudio = false;
                if (hiRet.GetSelectedProgram().IsStreamingProgram)
                {
                    hiRet.IsDeviceConnected = true; // assume accessory connected so we can select a streaming program in demo mode
                }
                // This property cannot be the default in demo mode, we use default gain as a trigger to 
                // do the programme setting.
                hiRet.GainInfo = GainInfo.Default(hiRet.Info);
                // This relies on the platform enum being ordered. Platforms at or after NadiaHalf
                // count as receiver-in-ear capable.
                hiRet.IsReceiverInEarSupported = hiRet.Info.ProductInfo.Platform >= ProductInformationPlatform.NadiaHalf;
            }

            if (demoMode && (!string.IsNullOrEmpty(demoModeConfigurationJSON)))
            {
                var demoModeConfiguration = DemoModeConfiguration.LoadDemoModeConfiguration(demoModeConfigurationJSON);
                var demoModeProgramNames = demoModeConfiguration.DemoHearingInstrumentDescriptor.DemoProgramDescriptors.Select(p => p.Name).ToList();
                // Names are applied last, after the demo binding has attached the instrument and
                // its programs.
                ApplyProgramNames(hiRet.AllPrograms, demoModeProgramNames);
            }

            return hiRet;
        }


        private bool IsDemoMode()
        {
            // Demo mode is derived from the instrument UUIDs, not from the constructor flag. Both
            // sides must carry the demo UUIDs.
            return (
                   (this.hiLeft.UUID == "12345678-1234-1234-1234-000000000000")
                && (this.hiRight.UUID == "12345678-1234-1234-1234-111111111111")
                );
        }
        /// <summary>
        /// The cache key is the type name concatenated with the property name, with no separator.
        /// Entries are only ever added.
        /// </summary>
        readonly List<string> ignoredPropertiesCache = new List<string>();

        /// <summary>
        /// Writes the hearing instruments properties to persistence.  Introspects the object and checks each property
        /// to see if it associated with the [Json] attribute.  This is association is the way we can control what is written to persitence.
        /// This is a 2 step approach to minimize the the amount of introspection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandlePropertyChanged(IHearingInstrument hearingInstrument, object sender, PropertyChangedEventArgs e)
        {
            // We do the lookup of the Runtimeproperty in a fashion that takes reflection viability 
            // on stripped managed libraries into account.

            if (ignoredPropertiesCache.Contains(sender.GetType()?.ToString() + e.PropertyName)) 
            {
                return;
            }

            var property = sender.GetType().GetRuntimeProperty(e.PropertyName);
            // IsBatchUpdating passes even if it carries JsonIgnore, so changing it still
            // serializes the instrument. When batch updating is turned off, the changes it held
            // back are written in one save. Any other property that is not found, or carries
            // JsonIgnore, is cached as ignored and never inspected again.
            if (null != property
                && 
                   (e.PropertyName == nameof(hearingInstrument.IsBatchUpdating)
                    || property.GetCustomAttribute(typeof(JsonIgnoreAttribute)) == null))
            {
                // Accelerate deserialization of json database by not serialising and then persist immediately on
                // each and every change
                if (hearingInstrument.IsBatchUpdating)
                {
                    // do nothing
                }
                else
                {
                    string value = JsonConvert.SerializeObject(hearingInstrument);
                    // The key comes from the instrument UUID. CreateHearingInstrument reads it
                    // back under the lock-in UUID for the side, so a save is only reloaded when
                    // the two match.
                    persistenceManager.SetUserSetting(HearingModel.HearingInstrumentSettingName(hearingInstrument.UUID), value);
                }
            }
            else 
            {
                ignoredPropertiesCache.Add(sender.GetType()?.ToString() + e.PropertyName);
            }
        }

        /// <summary>
        /// Holds the configuration last announced through HearingSystemConfigurationChanged. Events
        /// fire only when it changes.
        /// </summary>
        private HearingSystemConfiguration oldHearingSystemConfiguration;

        private bool warningIssuedForHearingSystemConfiguration = false;
        private void CheckHearingSystemConfiguration()
        {
            // The warning is only issued in debug mode with an owner set, and at most once until
            // the configuration changes.
            if (OwnerHM == null) return;
            if (!(_configurationManager.Configuration.DebugMode == true)) return;
            if (warningIssuedForHearingSystemConfiguration) return;

            // A fitted id of zero on any paired instrument is checked first, before the
            // binaural-only comparisons.
            if (GetPairedHearingInstruments().Any(hi => hi.LastFittedId == 0))
            {
                if (OwnerHM as HearingModel is HearingModel hm) hm.LogMessage("Suspicious Hearing System", "Hearing instrument with last fitted id 0 found in current hearing system configuration");
                warningIssuedForHearingSystemConfiguration = true;
                return;
            }

            if (GetHearingSystemConfiguration() != HearingSystemConfiguration.Binaural) return;
            if (hiLeft.LastFittedId != hiRight.LastFittedId)
            {
                if (OwnerHM as HearingModel is HearingModel hm) hm.LogMessage("Suspicious Hearing System", "Hearing instruments with different last fitted ids found in current binaural hearing system configuration");
                warningIssuedForHearingSystemConfiguration = true;
                return;
            }

            if (hiLeft.NbOfFittedManualPrograms != hiRight.NbOfFittedManualPrograms)
            {
                if (OwnerHM as HearingModel is HearingModel hm) hm.LogMessage("Suspicious Hearing System", "Hearing instruments with different number of fitted programs found in current binaural hearing system configuration");
                warningIssuedForHearingSystemConfiguration = true;
                return;
            }
        }

        /// <summary>
        /// Unsubscribe from events.
        /// </summary>
        private void DetachHearingInstruments(IEnumerable<IHearingInstrument> hearingInstruments)
        {
            if (hearingInstruments == null)
            {
                return;
            }

            foreach (var hearingInstrument in hearingInstruments)
            {
                // Detaching tolerates null and non-HearingInstrument entries, which attaching does
                // not.
                var hi = hearingInstrument as HearingInstrument;
                if (hi != null)
                {
                    hi.PropertyChanged -= HearingInstrumentPropertyChanged;
                    hi.ProgramChangeCompleted -= OnProgramChangeCompleted;

                    // Only programs present in AllPrograms are unsubscribed. This must mirror
                    // AttachHearingInstruments, which picks handlers by side the same way.
                    foreach (var program in hi.AllPrograms)
                    {
                        if (hi.Side == HearingInstrumentSide.Left)
                        {
                            program.PropertyChanged -= ProgramPropertyChangedLeft;
                            program.DefaultFeatureValuesChanged -= ProgramFeatureValueChangedLeft;
                            program.CurrentFeatureValuesChanged -= ProgramFeatureValueChangedLeft;
                        }
                        else
                        {
                            program.PropertyChanged -= ProgramPropertyChangedRight;
                            program.DefaultFeatureValuesChanged -= ProgramFeatureValueChangedRight;
                            program.CurrentFeatureValuesChanged -= ProgramFeatureValueChangedRight;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribe to events.
        /// </summary>
        private void AttachHearingInstruments(IEnumerable<IHearingInstrument> hearingInstruments)
        {
            string operationName = "HearingSystem.AttachHearingInstruments";
            // Start and end are logged on all three trace channels. They are only finished in
            // OnProgramChangeCompleted.
            _tracer.Log("ProgramChange", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " start");


            foreach (var hearingInstrument in hearingInstruments)
            {
                var hi = hearingInstrument as HearingInstrument;
                hi.PropertyChanged += HearingInstrumentPropertyChanged;
                hi.ProgramChangeCompleted += OnProgramChangeCompleted;

                // The program list is taken as it stands now. Programs added to AllPrograms later
                // are not subscribed.
                foreach (var program in hi.AllPrograms)
                {
                    if (hi.Side == HearingInstrumentSide.Left)
                    {
                        program.PropertyChanged += ProgramPropertyChangedLeft;
                        program.DefaultFeatureValuesChanged += ProgramFeatureValueChangedLeft;
                        program.CurrentFeatureValuesChanged += ProgramFeatureValueChangedLeft;
                    }
                    else
                    {
                        program.PropertyChanged += ProgramPropertyChangedRight;
                        program.DefaultFeatureValuesChanged += ProgramFeatureValueChangedRight;
                        program.CurrentFeatureValuesChanged += ProgramFeatureValueChangedRight;
                    }
                }
            }

            _tracer.Log("ProgramChange", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " end");

        }

        // Keeps track of which side was connected last
        private HearingInstrumentSide lastConnectedSide = HearingInstrumentSide.Right;

        /// <summary>
        /// Handles changes to the state of a HearingInstrument that are triggered also when MOssdkHI dies or any of the HIs dies.
        /// New fittings retrieved from HI will result in IsDirty property on the HI which blocks persistence until IsDirty is false.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var hearingInstrument = sender as HearingInstrument;

            if (e.PropertyName == nameof(hearingInstrument.State))
            {
                // keep track on last connected side
                if (hearingInstrument.State == HearingInstrumentState.Connected)
                {
                    lastConnectedSide = hearingInstrument.Side;
                }

                // In demo mode, every State change re-evaluates the configuration. Outside demo
                // mode, this only happens on Connected, further below.
                if (IsDemoMode())
                {
                    HearingSystemConfiguration hearingSystemConfiguration = GetHearingSystemConfiguration();
                    if (oldHearingSystemConfiguration != hearingSystemConfiguration)
                    {
                        oldHearingSystemConfiguration = hearingSystemConfiguration;
                        this.HearingSystemConfigurationChanged?.Invoke(hearingSystemConfiguration);
                    }
                }

                // This is fetched in both modes but only used outside demo mode.
                string lockInUUID = (hearingInstrument.Side == HearingInstrumentSide.Left) ? persistenceManager.LockInLeftInstrument() : persistenceManager.LockInRightInstrument();

                if (!IsDemoMode())
                {
                    // This compares against the lock-in UUID stored for this instrument's own
                    // side.
                    if (hearingInstrument.State == HearingInstrumentState.Connecting && hearingInstrument.UUID != lockInUUID)
                    {
                        // By design this HI does not belong to this HS, so clear the other HI side (remember we are just connecting, so no connection just died and we will never become master because other side is not yet discovered)
                        HearingInstrument otherSideHI = (hearingInstrument.Side == HearingInstrumentSide.Left) ? hiRight : hiLeft;
                        // NB: otherSideHI may be unpaired and thus connecting (remember we start unpaired and paired during discovery now)
                        if (otherSideHI.State == HearingInstrumentState.Paired)
                        {
                            otherSideHI.Reset();
                        }

                        // make sure we always clear the HearingSystemConfiguration even if we can't be 100% certain that the configuration really changed when just reconnecting
                        if (oldHearingSystemConfiguration != HearingSystemConfiguration.None)
                        {
                            oldHearingSystemConfiguration = HearingSystemConfiguration.None;
                            this.HearingSystemConfigurationChanged?.Invoke(HearingSystemConfiguration.None);
                        }
                    }
                }

                if (!IsDemoMode() && hearingInstrument.State == HearingInstrumentState.Connected)
                {
                    bool enabled = true;
                    var connectedInstruments = GetConnectedHearingInstruments();
                    if (hearingInstrument.Info.OtherId != "")
                    {
                        // An instrument with a non-empty OtherId expects a partner. The
                        // configuration is only re-evaluated once both are connected and both
                        // report an OtherId. With one connected, or a partner that has an empty
                        // OtherId, nothing is announced. An instrument with an empty OtherId only
                        // counts when it is the only one connected.
                        enabled &= (
                            (connectedInstruments.Count == 2) &&
                            //both instruments are connected and share UUID with last known hearing system configuration
                            !connectedInstruments.Any((hi) => hi.Info.OtherId == ""));
                    }
                    else
                    {
                        enabled &=
                            //Only one instrument connected
                            (connectedInstruments.Count == 1) ;
                    }


                    if (enabled)
                    {
                        HearingSystemConfiguration hearingSystemConfiguration = GetHearingSystemConfiguration();
                        if (oldHearingSystemConfiguration != hearingSystemConfiguration)
                        {
                            oldHearingSystemConfiguration = hearingSystemConfiguration;
                            // A new configuration re-arms the one-time warning in
                            // CheckHearingSystemConfiguration.
                            warningIssuedForHearingSystemConfiguration = false;
                            this.HearingSystemConfigurationChanged?.Invoke(hearingSystemConfiguration);

                            // A configuration change clears FittingChanged without raising
                            // HearingSystemFittingChanged. The fitting event only fires when the
                            // configuration is unchanged.
                            foreach (var hi in GetConnectedHearingInstruments())
                            {
                                ((HearingInstrument)hi).FittingChanged = false;
                            }
                        }
                        else
                        {
                            bool fittingChanged = false;
                            foreach (HearingInstrument hearingInstrument1 in GetConnectedHearingInstruments())
                            {
                                if (hearingInstrument1.FittingChanged)
                                {
                                    fittingChanged = true;
                                    hearingInstrument1.FittingChanged = false;
                                }
                            }

                            if (fittingChanged && (HearingSystemFittingChanged != null))
                            {
                                HearingSystemFittingChanged();
                            }
                        }
                    }

                    if (enabled)
                    {
                        CheckHearingSystemConfiguration();
                    }

                    // reapply standard features for P5 HIs when device reconnects
                    if (hearingInstrument.Info.IsP5)
                    {
                        (hearingInstrument.GetSelectedProgram() as Program).ReapplyStandardFeatures();
                    }
                }
            }
            // Every property change, State included, is considered for persistence after the state
            // handling above.
            HandlePropertyChanged(hearingInstrument, sender, e);
        }

        /// <summary>
        /// Handles the completion of a program change on a hearing instrument.
        /// </summary>
        private async void OnProgramChangeCompleted()
        {
            string operationName = "HearingSystem.OnProgramChangeCompleted";
            _tracer.Log("ProgramChange", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " start");

            // Workaround for big gain adjustments (like loud speech which increases gains by 20db). We need to
            // hold up the completion of the program change for a little while to allow both hearing instruments
            // to handle the full program problem settling within a few seconds
            await Task.Delay(2000);

            if (!hiLeft.OngoingProgramChange && !hiRight.OngoingProgramChange && !hiLeft.IsBatchUpdating && !hiRight.IsBatchUpdating)
            {
                // ensure alignment, for instance when safe fallback took over
                CheckGainInfoAlignment();
                CheckStandardFeaturesAlignment();

                // Numbers 1 and 2 follow the left-then-right order of connected instruments. With
                // only the right connected, it logs to channel 1.
                int hearingSystemConfigurationSideNumber = 1;
                foreach (var hearingInstrument in GetConnectedHearingInstruments())
                {
                    // reapply standard features for P5 HIs when program change is finished, in case other HIs
                    // device mode etc. would have overriden features like OC, if the OC level should be higher
                    if (hearingInstrument.Info.IsP5)
                    {
                        (hearingInstrument.GetSelectedProgram() as Program).ReapplyStandardFeatures();
                    }

                    _tracer.Log(
                        $"ProgramChangeHearingInstrument{hearingSystemConfigurationSideNumber}",
                        $"{operationName} hearingInstrument.UUID={hearingInstrument.UUID}");
                    hearingSystemConfigurationSideNumber++;
                }
            }

            _tracer.Log("ProgramChange", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " end");
            _tracer.Finish("ProgramChange");
            _tracer.Finish("ProgramChangeHearingInstrument1");
            _tracer.Finish("ProgramChangeHearingInstrument2");
        }

        private void ProgramPropertyChanged(HearingInstrument hearingInstrument, object sender, PropertyChangedEventArgs e)
        {
            var program = sender as Program;
            // Only IsAutoDAIManualProgram is handled here. Every other program property goes
            // straight to persistence.
            if (e.PropertyName == PropertyUtility.GetPropertyName<bool>(() => program.IsAutoDAIManualProgram))
            {
                if (!IsDemoMode())
                {
                    if (hearingInstrument.State == HearingInstrumentState.Connecting || hearingInstrument.State == HearingInstrumentState.Connected)
                    {
                        //Align program properties betwenn HIs if fitting changed and program is AutoDAI-Manual
                        if (hearingInstrument.FittingChanged && program.IsAutoDAIManualProgram && aligningIsAutoDAIManualProgram == false)
                        {
                            HearingInstrument otherSideHI = (hearingInstrument.Side == HearingInstrumentSide.Left) ? hiRight : hiLeft;
                            if (otherSideHI.State != HearingInstrumentState.NotUsed)
                            {
                                var otherSideProgram = (otherSideHI.AllPrograms[(int)program.Index]) as Program;
                                // Align, if the program is the AutoDAI Program (UnifiedEnvironmentId == 9) and is fitted
                                if (program.IsFitted && program.UnifiedEnvironmentId == 9u)
                                {
                                    // Setting the other side's IsAutoDAIManualProgram raises
                                    // PropertyChanged on that program, which comes back into this
                                    // method through the other side's handler. While this flag is
                                    // true, that call skips alignment, so the two sides cannot
                                    // keep copying the value to each other.
                                    aligningIsAutoDAIManualProgram = true;
                                    if (!otherSideProgram.IsAutoDAIManualProgram)
                                    {
                                        otherSideProgram.IsAutoDAIManualProgram = true;

                                        //Note: Do not set FittingChanged for connected because the "synchronization" is append to source HI and thus does not give any hint to any missin in fitting when writing to other HI
                                        if (hearingInstrument.State == HearingInstrumentState.Connected)
                                        {
                                            otherSideHI.FittingChanged = false;
                                        }
                                    }
                                    aligningIsAutoDAIManualProgram = false;
                                }
                            }

                            // FittingChanged is only cleared, and the system fitting event only
                            // raised, for a connected source instrument.
                            if (hearingInstrument.State == HearingInstrumentState.Connected)
                            {
                                hearingInstrument.FittingChanged = false;
                                HearingSystemFittingChanged?.Invoke();
                            }
                        }
                    }
                }
            }
            HandlePropertyChanged(hearingInstrument, sender, e);
        }

        bool aligningIsAutoDAIManualProgram = false;

        private void ProgramPropertyChangedLeft(object sender, PropertyChangedEventArgs e)
        {
            ProgramPropertyChanged(hiLeft, sender, e);
        }

        private void ProgramPropertyChangedRight(object sender, PropertyChangedEventArgs e)
        {
            ProgramPropertyChanged(hiRight, sender, e);
        }

        private void ProgramFeatureValueChanged(IHearingInstrument hearingInstrument)
        {
            // Feature value changes are persisted immediately on every event, without the
            // IsBatchUpdating check that HandlePropertyChanged makes.
            string value = JsonConvert.SerializeObject(hearingInstrument);
            persistenceManager.SetUserSetting(HearingModel.HearingInstrumentSettingName(hearingInstrument.UUID), value);
        }

        private void ProgramFeatureValueChangedLeft()
        {
            ProgramFeatureValueChanged(hiLeft);
        }

        private void ProgramFeatureValueChangedRight()
        {
            ProgramFeatureValueChanged(hiRight);
        }

        /// <summary>
        /// Check if gain info of both HIs are aligned, and aligns if not.
        /// Updates gain info of other HI on program change and also if HI connection goes from connecting/connected
        /// to connected, ie it conservers all changes done while in connecting/connected state!
        /// </summary>
        private void CheckGainInfoAlignment()
        {
            logger.Trace("CheckGainInfoAlignment");            

            // Decided to not do any alignment on instruments which are OTC
            if (AnyInstrumentsOTC())
                return;

            if (!IsDemoMode())
            {
                if (GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural)
                {
                    if (HearingSystemFullyConnected())
                    {
                        // Alignment only happens while both sides are on the same program.
                        if (hiLeft.SelectedProgramIndex == hiRight.SelectedProgramIndex)
                        {
                            var gainInfoLeft = hiLeft.GainInfo;
                            var gainInfoRight = hiRight.GainInfo;
                            var defaultGainInfo = GainInfo.Default(hiLeft.Info);

                            // Only the side still at the default gain receives the other side's
                            // values. If both are non-default and differ, they are merged. If both
                            // are at the default, nothing changes. The default is derived from the
                            // left instrument's Info and is used for both comparisons.
                            if (gainInfoLeft == defaultGainInfo && gainInfoRight != defaultGainInfo)
                            {
                                logger.Info("Align gain info settings of left hi with gain info settings of right hi");
                                hiLeft.OngoingGainInfoAlignment = true;
                                hiLeft.SetGainInfo(gainInfoRight, false);
                                hiLeft.OngoingGainInfoAlignment = false;
                            }
                            else if (gainInfoLeft != defaultGainInfo && gainInfoRight == defaultGainInfo)
                            {
                                logger.Info("Align gain info settings of right hi with gain info settings of left hi");
                                hiRight.OngoingGainInfoAlignment = true;
                                hiRight.SetGainInfo(gainInfoLeft, false);
                                hiRight.OngoingGainInfoAlignment = false;
                            }
                            else if (gainInfoLeft != defaultGainInfo && gainInfoRight != defaultGainInfo)
                            {
                                if (IsGainInfoMisaligned())
                                {
                                    logger.Info("Align gain info settings of left hi and right hi");
                                    var alignedGainInfo = CreateAlignedGainInfo(gainInfoLeft, gainInfoRight);
                                    hiLeft.OngoingGainInfoAlignment = true;
                                    hiLeft.SetGainInfo(alignedGainInfo.Left, false);
                                    hiLeft.OngoingGainInfoAlignment = false;
                                    hiRight.OngoingGainInfoAlignment = true;
                                    hiRight.SetGainInfo(alignedGainInfo.Right, false);
                                    hiRight.OngoingGainInfoAlignment = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a list of all possible feature name for alignment/copying feature features. Note that this
        /// does not include the third level SE split AudioSmart 25 Audio features. If these settings also need
        /// to be copied, that needs to be taken care of separately.
        /// </summary>
        /// <returns></returns>
        private static List<String> CreateFeatureNamesAll()
        {
            // A new list is built on each call, in the order low-level SE, OTC, high-level TM.
            // Duplicates across those lists are kept.
            List<String> featureNamesAll = new List<string>();

            // SE split features
            foreach (String featureName in AdvancedFeaturesGlobals.FeatureNamesLowLevelSoundEnhancer)
            {
                featureNamesAll.Add(featureName);
            }

            // OTC split features
            foreach (String featureName in AdvancedFeaturesGlobals.FeatureNamesOTC)
            {
                featureNamesAll.Add(featureName);
            }

            // TM split features
            foreach (String featureName in AdvancedFeaturesGlobals.FeatureNamesHighLevelTinnitusManager)
            {
                featureNamesAll.Add(featureName);
            }

            return featureNamesAll;
        }

        /// <summary>
        /// External interface method to express intent, when mainly writing test code
        /// </summary>
        public void CheckAlignment()
        {
            // Gain info is aligned before standard features, the same order used after a program
            // change.
            CheckGainInfoAlignment();
            CheckStandardFeaturesAlignment();
        }

        private void CheckStandardFeaturesAlignment()
        {
            logger.Trace("CheckStandardFeaturesAlignment");

            if (!IsDemoMode())
            {
                if (GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural)
                {
                    // do not apply alignment of standard features if either hearing instruments is Palpatine 4
                    // impls. alignment of gain and MPO, is done on hi side for Tsg5
                    if (hiLeft.Info.ProductInfo.Platform != ProductInformationPlatform.Palpatine4 && hiRight.Info.ProductInfo.Platform != ProductInformationPlatform.Palpatine4)
                    {
                        if (HearingSystemFullyConnected())
                        {
                            if (hiLeft.SelectedProgramIndex == hiRight.SelectedProgramIndex)
                            {
                                // prevent from caller wanting to ignore updating persistence to choke the alignment logic
                                if (hiLeft.IsBatchUpdating == false && hiRight.IsBatchUpdating == false)
                                {
                                    var programLeft = hiLeft.GetSelectedProgram() as Program;
                                    var programRight = hiRight.GetSelectedProgram() as Program;

                                    // skip alignment of programs without enabled features
                                    if (programLeft.AnyEnabledFeatures() || programRight.AnyEnabledFeatures())
                                    {
                                        var standardFeaturesLeft = programLeft.StandardFeatures;
                                        var standardFeaturesRight = programRight.StandardFeatures;
                                        var defaultStandardFeaturesLeft = programLeft.DefaultStandardFeatures;
                                        var defaultStandardFeaturesRight = programRight.DefaultStandardFeatures;
                                        // The generic default is sized from the left program's
                                        // feature count.
                                        var standardFeaturesDefault = StandardFeatures.Default(standardFeaturesLeft.NbOfStandardFeatures);

                                        // Runs only when both programs have fitted defaults that
                                        // differ from the generic default. It copies from the side
                                        // that has moved off its defaults into the side that is
                                        // still on them. If both have moved, or both are on
                                        // defaults, nothing is changed.
                                        if (defaultStandardFeaturesLeft != standardFeaturesDefault && defaultStandardFeaturesRight != standardFeaturesDefault)
                                        {
                                            if (standardFeaturesLeft == defaultStandardFeaturesLeft && standardFeaturesRight != defaultStandardFeaturesRight)
                                            {
                                                logger.Info("Align standard features settings of left hi with standard features settings of right hi");
                                                foreach (String featureName in CreateFeatureNamesAll())
                                                {
                                                    // Only features that both programs describe are
                                                    // copied.
                                                    if (programLeft.GetFeatureDescriptorForFeatureWithName(featureName) != null && programRight.GetFeatureDescriptorForFeatureWithName(featureName) != null)
                                                    {
                                                        String featureValueName = programRight.GetCurrentFeatureValueNameForFeatureWithName(featureName);
                                                        programLeft.OngoingStandardFeaturesAlignment = true;
                                                        programLeft.SetCurrentFeatureValueForFeatureWithName(featureName, featureValueName, false);
                                                        programLeft.OngoingStandardFeaturesAlignment = false;
                                                    }
                                                }
                                            }
                                            else if (standardFeaturesLeft != defaultStandardFeaturesLeft && standardFeaturesRight == defaultStandardFeaturesRight)
                                            {
                                                logger.Info("Align standard features settings of right hi with standard features settings of left hi");
                                                foreach (String featureName in CreateFeatureNamesAll())
                                                {
                                                    if (programLeft.GetFeatureDescriptorForFeatureWithName(featureName) != null && programRight.GetFeatureDescriptorForFeatureWithName(featureName) != null)
                                                    {
                                                        String featureValueName = programLeft.GetCurrentFeatureValueNameForFeatureWithName(featureName);
                                                        programRight.OngoingStandardFeaturesAlignment = true;
                                                        programRight.SetCurrentFeatureValueForFeatureWithName(featureName, featureValueName, false);
                                                        programRight.OngoingStandardFeaturesAlignment = false;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private bool AnyStdFeaturesPrograms(Func<Program, bool> predicate)
        {
            foreach (var hearingInstrument in GetPairedHearingInstruments())
            {
                foreach (Program program in hearingInstrument.StdFeaturesPrograms)
                {
                    // Only fitted programs on paired instruments are tested. The check stops at
                    // the first match.
                    if (program.IsFitted && predicate(program))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void RaiseFittingChangedEvent()
        {
            // The fitting event is only raised here in demo mode.
            if (IsDemoMode() && HearingSystemFittingChanged != null)
            {                       
                this.HearingSystemFittingChanged();
            }
        }

        #region Unit Tests Only
        /// <summary>
        /// Warning. This method is intended for Unit Tests Only.
        /// </summary>
        internal void UnitTest_SetHearingInstruments(HearingInstrument left, HearingInstrument right) 
        {
            // The old instruments are detached before they are replaced. A null argument keeps the
            // current instrument for that side.
            DetachHearingInstruments(this.HearingInstruments);

            this.hiLeft = (left != null) ? left : this.hiLeft;
            this.hiRight = (right != null) ? right : this.hiRight;

            AttachHearingInstruments(this.HearingInstruments);
        }
        #endregion

        public Task PersistGains()
        {
            // Only connected instruments persist. With none connected, the returned task completes
            // at once.
            return Task.WhenAll(GetConnectedHearingInstruments().Select(e => e.PersistGains()));
        }

        public Task PersistFeatures()
        {
            return Task.WhenAll(GetConnectedHearingInstruments().Select(e => e.PersistFeatures()));
        }

        private IPersistenceManager persistenceManager;
        private ConfigurationManager _configurationManager;
        private string demoModeConfigurationJSON = "";
        private readonly ITracer _tracer;
    }
}
