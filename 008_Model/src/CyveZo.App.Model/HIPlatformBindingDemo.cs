/*
 * Simulates a connected hearing instrument without hardware by filling the model from a JSON demo
 * configuration. Attach derives a fixed UUID per side and compares it with the instrument's
 * current one. On a change the instrument is treated as new: its Info, program table, standard
 * features, default volumes and feature flags are rebuilt from the descriptor through the base
 * class Apply methods and the local helpers. Otherwise only per-connection state such as
 * connection state, RSSI, battery, live volumes, gain info, melody and LED is refreshed. The
 * program steps run in a fixed order because later helpers read values that earlier ones wrote,
 * and detach only logs.
 */
using Common.Logging;
using HISide = Model.HearingInstrumentSide;
using Newtonsoft.Json;
using CyveZo.App.HI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Model
{
    public class HIPlatformBindingDemo : HIPlatformBindingBase
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIPlatformBindingDemo>();

        /// <summary>
        /// Raw JSON kept until attach; it is parsed anew on every attach.
        /// </summary>
        private string demoModeConfigurationJSON = "";

        public HIPlatformBindingDemo(string demoModeConfigurationJSON)
        {
            logger.Debug("HIPlatformBindingDemo Constructor");

            this.demoModeConfigurationJSON = demoModeConfigurationJSON;
}

        // Must match construction for normal HI attributed property in HIReadSessionsAuto.cs
        public void CheckThatAttributeExistsForProperty(Type type, string propertyName, Type attrType)
        {
            // Takes the first property with that exact name from GetRuntimeProperties; a missing
            // property, or one without an attribute of attrType, throws.
            PropertyInfo pi = (from p in type.GetRuntimeProperties() where p.Name == propertyName select p).FirstOrDefault();
            if (pi == null)
            {
                throw new Exception("Broken code assumption related to property !!!");
            }
            if (pi.GetCustomAttribute(attrType) == null)
            {
                throw new Exception("Broken code assumption related to attribute !!!");
            }
        }

        // Demo mode can be private labelled - Return null and do not deal with PL
        public override BLE.BLEAdvertisementPackage CreateBLEAdvertisementPackage()
        {
            return null;
        }

        const int DemoIndexPNR                  = 0; // Must match form factor for values to be used, otherwise HearingInstrument default values will be used
        const int DemoIndexBeamwidthLevel       = 1;
        const int DemoIndexBandsplitLevel       = 2;
        const int DemoIndexWindNoiseReduction   = 3;
        /// <summary>
        /// Impulse noise reduction uses slot 8, after natural sound at 7; slots at or past
        /// NbOfStandardFeatures are never written, so this one is only set when the platform has
        /// more than eight slots.
        /// </summary>
        const int DemoIndexImpulseNoiseReduction = 8;
        const int DemoIndexLowpassCutoffFrequency  = 4;
        const int DemoIndexHighpassCutoffFrequency = 5;
        const int DemoIndexAmplitudeModulation     = 6;
        const int DemoIndexNaturalSound            = 7;

        public override async Task AttachHearingInstrumentToHIPlatform(IHearingInstrument hearingInstrumentParam, IHIPlatform hiPlatformParam, bool skipSecurityStatusCheckParam, TrustedBondInformation? trustedBondInformationParam = null)
        {
            logger.Trace("AttachHearingInstrumentToHIPlatform Side: {0}", hearingInstrumentParam.Side);

            // The model must be the concrete HearingInstrument; any other type casts to null and
            // the first access below throws.
            hearingInstrument = hearingInstrumentParam as HearingInstrument;
            hiPlatform = hiPlatformParam;
            skipSecurityStatusCheck = skipSecurityStatusCheckParam;
            trustedBondInformation = trustedBondInformationParam;

            // d supplies the model number, device id and name, the default attenuation and the
            // per-program descriptors.
            DemoModeConfiguration demoModeConfiguration = DemoModeConfiguration.LoadDemoModeConfiguration(demoModeConfigurationJSON);
            DemoHearingInstrumentDescriptor d = demoModeConfiguration.DemoHearingInstrumentDescriptor;

            // Fixed per side, so reattaching the same side leaves uuidHasChanged false and keeps
            // the model as the last attach left it; a first attach or a side swap triggers the
            // full rebuild guarded by uuidHasChanged below.
            string newUUID = hearingInstrument.Side == HISide.Left ? "12345678-1234-1234-1234-000000000000" : "12345678-1234-1234-1234-111111111111";
            bool uuidHasChanged = hearingInstrument.UUID != newUUID;
            if (uuidHasChanged)
            {
                hearingInstrument.UUID = newUUID;
                hearingInstrument.IsSeeded = false;
            }

            // Connection state, RSSI, battery, mix-in and streaming are set on every attach,
            // whether or not the instrument is new.
            hearingInstrument.State = HearingInstrumentState.Connected;
            hearingInstrument.SetRSSI(-32);
            
            if (uuidHasChanged)
            {
                HearingInstrumentInfo info = HearingInstrumentInfo.Default();
                // Address, HIID and serial number are fixed constants chosen only by side.
                info.BluetoothAddress = hearingInstrument.Side == HISide.Left ?      0x7CA15D2C0000UL : 0x7CA15D2C0001UL;
                info.HIID =             hearingInstrument.Side == HISide.Left ?     new byte[] {0x8C,0x76,0xF5,0x4B,0xB6,0xF4,0x43,0x08,0xAA,0x11,0x91,0xD8,0x1C,0xEE,0xBB,0x24,0x00,0x00,0x00,0x00} :
                                                                                    new byte[] {0x52,0xB4,0xBE,0x39,0x50,0xB6,0xE8,0x2C,0xB2,0x9C,0xEE,0xBD,0x0C,0xBF,0x05,0xAA,0x00,0x00,0x00,0x01};
                info.FirmwareRevision = "L674P674C40";
                info.ModelNumber = d.ModelNumber;
                info.SerialNumber =  hearingInstrument.Side == HISide.Left ? "1600800000" : "1600800001";
                info.OwnId = "OwnId";
                info.OtherId = "OtherId";
                info.DeviceId = d.DeviceId;
                info.DeviceName = d.DeviceName;
                // The default firmware revision is replaced when the device name contains one of
                // these substrings; the checks run in the order D1, D2, P5 and the first match
                // wins, while a name with none of them keeps the default set above.
                if (info.DeviceName.Contains(".D1."))
                {
                    info.FirmwareRevision = "D1C01080101";
                }
                else if (info.DeviceName.Contains(".D2."))
                {
                    info.FirmwareRevision = "D2C01080101";
                }
                else if (info.DeviceName.Contains(".P5."))
                {
                    info.FirmwareRevision = "LE543P544";
                }

                info.PrivateLabelId = 0;

                // Info must be in place before the program steps below, because
                // ApplyProgramStandardFeatures and NbOfStandardFeatures read its platform and form
                // factor.
                hearingInstrument.Info = info;
            }
            hearingInstrument.BatteryLevel = 10;     // %
            hearingInstrument.BatteryChargingState = HIBatteryChargingState.NotCharging;
            hearingInstrument.MixInState = HIMixInState.NoMixIn;
            hearingInstrument.IsStreamingAudio = false;
            // The loops below read descriptors 0 to 15 and the overrides touch 5 to 10, so the
            // configuration needs at least 16 program descriptors.
            List<DemoProgramDescriptor> programDescriptors = d.DemoProgramDescriptors;

            if (uuidHasChanged)
            {
                // Size 16 matches the FlagCount check in ApplyProgramIsFitted; any other size
                // would make it drop the data.
                Common.BitVector isFitted = new Common.BitVector(16);
                for (int i = 0; i < 16; i++)
                {
                    isFitted[i] = programDescriptors[i].IsFitted;
                }
                ApplyProgramIsFitted(isFitted);

                Common.BitVector isAvailable = new Common.BitVector(16);
                for (int i = 0; i < 16; i++)
                {
                    // ApplyProgramIsAvailable applies this vector only when its P1 flag is set.
                    isAvailable[i] = ((i >= (byte)ProgramIndex.P1) && (i <= (byte)ProgramIndex.P4)) || ((i >= (byte)ProgramIndex.Auto_BTE) && (i <= (byte)ProgramIndex.T_Coil)) && isFitted[i];
                }
                ApplyProgramIsAvailable(isAvailable);

                // Only the first four programs take their ids from the descriptors, each stored at
                // the preset index its program index maps to; the last three preset slots get
                // fixed ids here.
                UInt32[] environmentIds = new UInt32[7];
                for (int i = 0; i < 4; i++)
                {
                    environmentIds[(int)HearingGlobals.PresetIndexFromProgramIndex((ProgramIndex)i)] = programDescriptors[i].EnvironmentId;
                }
                environmentIds[4] = 5;
                environmentIds[5] = 10;
                environmentIds[6] = 11;
                ApplyProgramEnvironmentIds(environmentIds);

                // The descriptor modes are the base, then entries 5 to 10 are overwritten with
                // fixed modes regardless of the configuration.
                byte[] inputModes = programDescriptors.Select(p => (byte)p.InputMode).ToArray();
                inputModes[5] =     (byte)ProgramInputMode.MonoDirectional;
                inputModes[6] =     (byte)ProgramInputMode.TVDirectFM;
                inputModes[7] =     (byte)ProgramInputMode.TVDirectFM;
                inputModes[8] =     (byte)ProgramInputMode.TVDirectFM;
                inputModes[9] =     (byte)ProgramInputMode.TVDirectFM;
                inputModes[10] =    (byte)ProgramInputMode.TVDirectFM;
                ApplyProgramInputModes(inputModes);

                // Assign device streamer cat. to program using accessory type others than Phone and Mic
                List<ProgramCategory> categories = programDescriptors.Select(p => p.Category).ToList();
                categories[6] =     ProgramCategory.DeviceStreamer; // P7
                categories[7] =     ProgramCategory.DeviceStreamer; // P8
                categories[8] =     ProgramCategory.DeviceStreamer; // P9
                categories[9] =     ProgramCategory.NoDevice;       // No name
                categories[10] =    ProgramCategory.DeviceStreamer; // P11
                ApplyProgramCategories(categories);

                // Categories and accessory types must be set before names, because
                // ApplyProgramNames passes each program's environment id and accessory type to the
                // name delegate.
                List<ProgramAccessoryType> accessoryTypes = programDescriptors.Select(p => p.AccessoryType).ToList();
                ApplyProgramAccessoryTypes(accessoryTypes);

                List<string> names = programDescriptors.Select(p => p.Name).ToList();
                ApplyProgramNames(names);

                List<Dictionary<string, string>> standardFeaturesDescriptorList = programDescriptors.Select(p => p.StandardFeatures).ToList();
                ApplyProgramStandardFeatures(standardFeaturesDescriptorList);

                hearingInstrument.AvailableProgramsVersion = 7;
                hearingInstrument.LastFittedId = 1481678200;
                hearingInstrument.SelectedProgramIndex = ProgramIndex.P1;
                // The configured default attenuation becomes the current volume for both the
                // microphone and the device default.
                Volume volume = Volume.Default();
                volume.CurrentVolume = d.DefaultAttenuation;
                hearingInstrument.DefaultMicrophoneVolume = volume;
                hearingInstrument.DefaultDeviceVolume = volume;
                hearingInstrument.IsRemoteControlPaired = true;
                hearingInstrument.IsBTBPaired = true;
            }
            // Live volumes restart from the defaults on every attach, even when the rest of the
            // model is kept.
            hearingInstrument.MicrophoneVolume = hearingInstrument.DefaultMicrophoneVolume;
            hearingInstrument.DeviceVolume = hearingInstrument.DefaultDeviceVolume;
            hearingInstrument.IsDeviceConnected = false;
            
            if (uuidHasChanged)
            {
                hearingInstrument.SatisfyActivated = false;
                hearingInstrument.SatisfyProgress = 32767;
                hearingInstrument.GainInfoEnabled = true;
            }
            // Rebuilt from Info on every attach, so it follows whatever Info the instrument
            // currently holds.
            hearingInstrument.GainInfo = GainInfo.Default(hearingInstrument.Info);
            hearingInstrument.EnableStickyVolumeControl = false;
            hearingInstrument.Melody = HearingInstrumentMelody.Program1Selected;
            hearingInstrument.Led = HearingInstrumentLed.Program1;

            if (uuidHasChanged)
            {
                hearingInstrument.IsRFTEnabled = true;
                hearingInstrument.IsRFUEnabled = true;
            }
        }

        /// <summary>
        /// Writes a fitted name for all 16 slots. A name from the demo-mode delegate wins when the
        /// delegate is set and returns non-null; otherwise names[i] from the descriptors is used.
        /// For example, a delegate returning null for slot 3 leaves the descriptor's name on that
        /// slot.
        /// </summary>
        private void ApplyProgramNames(IList<string> names)
        {
            for (int i = 0; i < 16; i++)
            {
                IProgram program = hearingInstrument.GetProgramForIndex((ProgramIndex)i);
                // Fill out special preset names of importance
                string name = null;
                if (HearingModel.GetDemoModeProgramNameDeleg() != null)
                {
                    name = HearingModel.GetDemoModeProgramNameDeleg()((int)program.UnifiedEnvironmentId, program.AccessoryType);
                }
                (program as Program)?.SetFittedName(name ?? names[i]);
            }
        }

        /// <summary>
        /// Uses the Program at every slot from 0 to 15, and each takes the category at the same
        /// list position.
        /// </summary>
        private void ApplyProgramCategories(IList<ProgramCategory> categories)
        {
            for (int i = 0; i < 16; i++)
            {
                (hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program).Category = categories[i];
            }
        }

        private void ApplyProgramAccessoryTypes(IList<ProgramAccessoryType> accessoryTypes)
        {
            for (int i = 0; i < 16; i++)
            {
                (hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program).AccessoryType = accessoryTypes[i];
            }
        }

        /// <summary>
        /// Maps a configuration feature name to its slot: for example, WindNoiseReduction gives 3
        /// and Tsg.NaturalSound gives 7, while any other name gives -1 and is skipped by the
        /// caller.
        /// </summary>
        private int GetStandardFeaturesIndexForFeatureWithName(string featureName)
        {
            switch (featureName)
            {
                case "Pnr.Mode":
                    return DemoIndexPNR;
                case "Directionality.BeamwidthLevel":
                    return DemoIndexBeamwidthLevel;
                case "Directionality.BandsplitLevel":
                    return DemoIndexBandsplitLevel;
                case "WindNoiseReduction":
                    return DemoIndexWindNoiseReduction;
                case "ImpulseNoiseReductionModeRecipe":
                    return DemoIndexImpulseNoiseReduction;
                case "Tsg.LowpassCutoffFrequency":
                    return DemoIndexLowpassCutoffFrequency;
                case "Tsg.HighpassCutoffFrequency":
                    return DemoIndexHighpassCutoffFrequency;
                case "Tsg.AmplitudeModulationAttenuation":
                    return DemoIndexAmplitudeModulation;
                case "Tsg.NaturalSound":
                    return DemoIndexNaturalSound;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Turns each program's name-to-value dictionary into feature command ids from the feature
        /// database and sets TSGEnabled. Nothing is written for Palpatine4, or when the query finds
        /// no versions, so the programs keep their existing standard features.
        /// </summary>
        private void ApplyProgramStandardFeatures(List<Dictionary<string,string>> standardFeaturesDescriptorList)
        {
            ProductInformationPlatform platform = hearingInstrument.Info.ProductInfo.Platform;
            if (platform == ProductInformationPlatform.Palpatine4)
            {
                return; // Bail out, nothing to do in this demo mode
            }

            // Keep in sync with production code (HIPlatformBindingReal) code in AppModel, start
            IReadOnlyList<IProgram> stdFeaturesPrograms = hearingInstrument.StdFeaturesPrograms;
            FeatureDatabaseSession featureDatabaseSession = new FeatureDatabaseSession();
            int versions = featureDatabaseSession.PerformQueryForPlatform(platform,
                                                                          hearingInstrument.Info.ProductInfo.FormFactor,
                                                                          stdFeaturesPrograms.Select(p => p.UnifiedEnvironmentId).ToList() );
            if (versions == 0)
            {
                return; // Bail out, nothing to do in this demo mode
            }

            // Blocks the calling thread until the checker exists; a failure in the factory
            // surfaces here as an AggregateException.
            Task<HearingInstrumentCheckerBase> task = HearingModel.GetHearingInstrumentCheckerFactory().CreateInstance();
            task.Wait();
            HearingInstrumentCheckerBase hearingInstrumentChecker = task.Result;
            hearingInstrumentChecker.HearingInstrumentInfo = hearingInstrument.Info;
            // Keep in sync with production code (HIPlatformBindingReal) code in AppModel, end

            foreach (Program program in stdFeaturesPrograms)
            {
                // Initially set all standard features as unavailable
                StandardFeatures standardFeatures = StandardFeatures.Default(NbOfStandardFeatures);
                // Descriptors are looked up by the program's index, so list position must match
                // ProgramIndex. A null entry leaves every slot at its default and leaves
                // TSGEnabled untouched.
                Dictionary<string, string> standardFeaturesDescriptor = standardFeaturesDescriptorList[(byte)program.Index];
                if (standardFeaturesDescriptor != null)
                {
                    bool enableTinnitusManager = false;
                    foreach (KeyValuePair<string, string> kv in standardFeaturesDescriptor)
                    {
                        string featureName = kv.Key;
                        string featureValueName = kv.Value;

                        // On platforms with the P5P6 slot count this feature is dropped before
                        // anything else, so it also cannot switch on the tinnitus flag.
                        if (featureName == "ImpulseNoiseReductionModeRecipe" && standardFeatures.NbOfStandardFeatures == StandardFeatures.NbOfStandardFeaturesP5P6)
                        { 
                            continue;
                        }

                        if (featureName == "Tsg.NaturalSound")
                        {
                            // The value name is converted to its unified form and back, using the
                            // instrument's side, before the database lookup.
                            featureValueName = AdvancedFeaturesGlobals.DeriveNaturalSoundFeatureValueNameFromNaturalSoundUnifiedFeatureValueName(AdvancedFeaturesGlobals.DeriveNaturalSoundUnifiedFeatureValueNameFromNaturalSoundFeatureValueName(featureValueName), hearingInstrument.Side);
                        }
                        // Any feature named in the tinnitus manager list turns the flag on,
                        // whether or not it maps to a slot.
                        enableTinnitusManager |= AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains(featureName);
                        int featureIndex = GetStandardFeaturesIndexForFeatureWithName(featureName);
                        // Both checks matter: -1 marks an unknown name, and the upper bound drops
                        // slots the platform lacks, such as slot 8 when there are eight slots or
                        // fewer.
                        if (featureIndex != -1 && featureIndex < standardFeatures.NbOfStandardFeatures)
                        {
                            standardFeatures[featureIndex] = featureDatabaseSession.GetFeatureValueCommandIdForFeatureName(platform, featureName, featureValueName, program.UnifiedEnvironmentId);
                        }
                    }

                    // The checker can veto the flag when the instrument does not support the
                    // tinnitus manager.
                    if (enableTinnitusManager && !hearingInstrumentChecker.IsTinnitusManagerSupported())
                    {
                        logger.Trace("TSGEnabled overruled as tinnitus manager is not supported");
                        enableTinnitusManager = false;
                    }
                    program.TSGEnabled = enableTinnitusManager;
                }

                program.DefaultStandardFeatures = standardFeatures;
                program.StandardFeatures = standardFeatures;
            }

            // Releases the query result once all programs are filled.
            featureDatabaseSession.CleanupQueryResult();
        }

        /// <summary>
        /// Attach opened nothing, so detaching only logs and forget has no effect here.
        /// </summary>
        public override void DetachHearingInstrumentFromHIPlatform(bool forget)
        {
            logger.Trace("DetachHearingInstrumentFromHIPlatform Side: {0}", hearingInstrument.Side);
        }
    }
}
