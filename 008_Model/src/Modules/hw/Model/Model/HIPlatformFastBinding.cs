/*
 * Binds a model hearing instrument to a BLE hearing-instrument platform. Attaching wires device
 * and model events together. Connected then reads device properties through a property group
 * (root) and pipes them into the model, choosing between a full fitting re-read and a light
 * program refresh by comparing cached identifiers before and after the read. Program names,
 * categories and accessory pairings are read through a selector or offset property that must be
 * written just before the matching value is read, so those pairs run strictly in sequence. A
 * remote fine-tuning handler writes a certificate, streams an encrypted block in MTU-sized chunks
 * and waits on reset events signalled by notify callbacks. The class also builds a BLE
 * advertisement package from cached device-information values.
 */
using System;
using System.Linq;
using System.Threading;
using Common;
using CyveZo.App.HI;
using CyveZo.App.HI.Device;
using CyveZo.App.HI.DevInfo;
using System.Threading.Tasks;
using BitVector = Common.BitVector;
using CyveZo.App.HI.Platform;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Fit;
using Common.Logging;
using CyveZo.XPlatform.BleIdentifier;
using System.ComponentModel;
using CyveZo.App.HI.RegContent;
using Nito.AsyncEx;
using Persistence;
using CyveZo.App.Tracing;
using BLE;

namespace Model
{
    /// <summary>
    /// Encapsulates the flow of of data between Model and HI during communications, and performs more complex actions
    /// involving multiple properties, such as disconnect/connect.
    /// </summary>
    class HIPlatformFastBinding : HIPlatformBindingBase
    {
        /// <summary>
        /// Serializes ReadAccessories across overlapping Connected runs. Each accessory read writes
        /// the shared proximity-pairing offset and then reads the table entry it selects, so
        /// interleaved runs could pair one call's offset with another call's read.
        /// </summary>
        private readonly Common.AsyncLock _asyncLock = new Common.AsyncLock();
        /// <summary>
        /// Held by SetProgramName so that a selector write and the name write depending on it are
        /// never split by another SetProgramName call.
        /// </summary>
        private Nito.AsyncEx.AsyncLock programlock = new Nito.AsyncEx.AsyncLock();

        /// <summary>
        /// True while HiDeviceOnRSSIReceived is subscribed to the device RSSI event. It keeps the
        /// handler from being added twice or removed when it is absent.
        /// </summary>
        private bool rssiListenerAtached;
        /// <summary>
        /// Property group for the current platform, set in AttachHearingInstrumentToHIPlatform.
        /// Most reads here go through its lookups and cached values, so the methods that use it
        /// need attach to have run first.
        /// </summary>
        private IPlatformHolder root;

        /// <summary>
        /// Fills the instrument info from cached property values and a few live reads, choosing
        /// fields by interface type. The branches rely on HIInterfaceType ordering: ROCFP2 and
        /// newer take the first branch, and ROCL1 up to below ROCFP2 take the second. The method
        /// ends with a support check that can throw DiscoveryAbortedProductInformationException,
        /// which Connected and the attach method let through.
        /// </summary>
        internal async Task ReadHearingInstrumentInformation()
        {
            var hii = hearingInstrument.Info;
            if (hiPlatform.InterfaceType >= HIInterfaceType.ROCL3)
            {
                // Only ROCL3 and newer carry fitting data. The null-conditional chain leaves
                // FittingData null when the property is absent or has no cache.
                hearingInstrument.FittingData = root?.LookupProperty(typeof(FitFittingData))?.CachedValue;
            }

            string deviceName;
            if (hiPlatform.InterfaceType >= HIInterfaceType.ROCFP2)
            {
                // HIID and Bluetooth address are fetched live from the platform; the other
                // ROCFP2-only fields come from the root cache.
                var hiid = await hiPlatform.Get<DeviceHIID>();
                hii.HIID = hiid.Data;
                var btaddress = await hiPlatform.Get<DeviceBTAddress>();
                hii.BluetoothAddress = btaddress.GetBTAddress();
                // BitConverter reads the device ID from the first 4 cached bytes and the private
                // label ID from the first 2, in machine byte order.
                hii.DeviceId = BitConverter.ToUInt32(root.LookupProperty(typeof (GNDevInfoDeviceID)).CachedValue, 0);
                hii.PrivateLabelId = BitConverter.ToUInt16(root.LookupProperty(typeof(GNDevInfoPrivateLabelID)).CachedValue, 0);
            }

            // These string and network-ID fields are set for every interface type. The ROCL1
            // branch below overwrites the model number and firmware revision again.
            hii.SerialNumber = StringProperty.GetStringFromBytes(
                root.LookupProperty(typeof (DevInfoSerialNumber)).CachedValue);
            hii.ModelNumber = StringProperty.GetStringFromBytes(
                root.LookupProperty(typeof (DevInfoModelNumber)).CachedValue);
            hii.FirmwareRevision = StringProperty.GetStringFromBytes(
                root.LookupProperty(typeof (DevInfoFWRevision)).CachedValue);

            hii.OwnId = StringProperty.GetNetworkAddressFromBytes(
                root.LookupProperty(typeof (GNOwnID)).CachedValue);
            hii.OtherId = StringProperty.GetNetworkAddressFromBytes(
                root.LookupProperty(typeof (GNOtherID)).CachedValue);

            // Stays empty for interface types below ROCL1, and in that case DeviceName is not
            // assigned at all.
            deviceName = "";
            if (hiPlatform.InterfaceType >= HIInterfaceType.ROCFP2)
            {
                // Byte 0 of the brand-ID property is used as the brand and byte 1 as the device
                // configuration. Values not defined in the enums fall back to 0.
                var brandId = (root.LookupProperty(typeof (GNDevInfoBrandID)).CachedValue)[0];
                var deviceConfig = (root.LookupProperty(typeof(GNDevInfoBrandID)).CachedValue)[1];

                Brand brand = 0;
                if (Enum.IsDefined(typeof (Brand), brandId))
                    brand = (Brand) Enum.ToObject(typeof (Brand), brandId);

                DeviceConfiguration config = 0;
                if (Enum.IsDefined(typeof (DeviceConfiguration), deviceConfig))
                    config = (DeviceConfiguration) Enum.ToObject(typeof (DeviceConfiguration), deviceConfig);
                // The full name is built from device ID, brand and configuration together.
                deviceName =
                    new BleIdentifier((int) hii.DeviceId, brand) {CalibrationPowerlevel = config}.
                        ToDeviceNameWithBrandAndVersionInfo();
                
                // A name built from the configuration alone supplies its last two characters,
                // which are spliced in before the last four characters of the full name. For a
                // full name ABCDEFGH and a generic name ending in xy, DeviceName becomes
                // ABCDxyEFGH. Substring throws if the full name is shorter than four characters or
                // the generic one shorter than two.
                var deviceNameGenericIndicatorString = new BleIdentifier() { CalibrationPowerlevel = config }.ToDeviceName();
                var genericIndicatorPart = deviceNameGenericIndicatorString.Substring(deviceNameGenericIndicatorString.Length - 2);
                hii.DeviceName = deviceName.Substring(0, deviceName.Length - 4) + genericIndicatorPart + deviceName.Substring(deviceName.Length - 4);
            }
            else if (hiPlatform.InterfaceType >= HIInterfaceType.ROCL1)
            {
                // Older interfaces read firmware revision and product ID in one batched Read. The
                // firmware revision parsed from that property replaces the string set above, and
                // the trimmed product ID string becomes the device name.
                var firmware = await hiPlatform.Get<DevInfoFWRevision>();
                var deviceInfoProductIDProperty = await hiPlatform.Get<GNDevInfoProductID>();
                await hiPlatform.Read(new IHIProperty[] {firmware, deviceInfoProductIDProperty});

                hii.PrivateLabelId = BitConverter.ToUInt16(root.LookupProperty(typeof(GNDevInfoPrivateLabelID)).CachedValue, 0);
                hii.FirmwareRevision = firmware.GetFirmwareRevision();
                hii.ModelNumber = StringProperty.GetStringFromBytes(
                    root.LookupProperty(typeof(DevInfoModelNumber)).CachedValue);

                deviceName = deviceInfoProductIDProperty.GetDevInfoProductID();
                hii.DeviceName = deviceName.Trim();
            }

            // The info is written back before the support check, so it is stored on the instrument
            // even when the check throws.
            hearingInstrument.Info = hii;
            if (hiPlatform.InterfaceType >= HIInterfaceType.ROCL1)
            {
                CheckHearingInstrumentInformation(hii);
            }
        }

        /// <summary>
        /// Throws when the checker reports the instrument as unsupported. The exception carries the
        /// rejected info together with the ProductInformation reason.
        /// </summary>
        private void CheckHearingInstrumentInformation(HearingInstrumentInfo info)
        {
            var al = new HearingInstrumentCheckerBase { HearingInstrumentInfo = info };
            if (!al.IsHearingInstrumentSupported())
            {
                throw new DiscoveryAbortedProductInformationException(DiscoveryAbortReason.ProductInformation, info);
            }
        }

        /// <summary>
        /// Streamer types are always re-read. BTB and remote-control pairing are re-read on a full
        /// read or while not yet paired, so a paired flag stays set across light reconnects.
        /// </summary>
        internal async Task ReadAccessories(bool all)
        {
            await ReadStreamerTypes(all);
            if (all || !hearingInstrument.IsBTBPaired)
            {
                await ReadBTBPaired();
            }
            if (all || !hearingInstrument.IsRemoteControlPaired)
            {
                await ReadRemoteControlPaired();
            }
        }

        /// <summary>
        /// Refreshes per-program standard features on interfaces newer than ROCL1; Connected calls
        /// it when no full fitting read took place. It reads the all-features property live, then
        /// assigns one entry per program index below both the fitted-program flag count and the
        /// array length. With 10 flags and 8 entries, programs 0 to 7 are updated and programs 8
        /// and 9 keep their values.
        /// </summary>
        internal async Task ReadStandardFeatures() 
        {
            if (hiPlatform.InterfaceType <= HIInterfaceType.ROCL1)
            {
                return;
            }
            var fittedPrograms = root.Lookup<GNFittedPrograms>();
            var allStandardFeatures = root.Lookup<GNAllStdFeatures>();
            var fittedProgramsFlag = fittedPrograms.GetFittedPrograms();
            var swallowfix = allStandardFeatures?.GetAllStdFeatures();
            await allStandardFeatures.Read();
            var stdFeatures = allStandardFeatures.GetAllStdFeatures();
            for (var k = 0; k < fittedProgramsFlag.FlagCount; k++)
            {
                if (k < stdFeatures.Length)
                {
                    (hearingInstrument.GetProgramForIndex((ProgramIndex) k) as Program).StandardFeatures = new StandardFeatures(stdFeatures[k]);
                }
            }
        }

        /// <summary>
        /// Queries each of the three streamer program slots through the proximity pairing table. A
        /// full read first resets every slot to NoAccessory; otherwise a slot keeps its previous
        /// type unless a new valid one is read.
        /// </summary>
        internal async Task ReadStreamerTypes(bool all)
        {
            var proximityOffset = await hiPlatform.Get<GNProximityPairingOffset>();
            var proximityTable = await hiPlatform.Get<GNProximityPairingTable>();

            // The table offset starts at StreamerA and is incremented once per slot, unavailable
            // slots included. So the second and third slots always use StreamerA + 1 and StreamerA
            // + 2, whichever slots are available.
            var type = HIProximityPairingOffset.StreamerA;
            foreach (var idx in new[] {ProgramIndex.StreamerA, ProgramIndex.StreamerB, ProgramIndex.StreamerC})
            {
                var program = hearingInstrument.GetProgramForIndex(idx) as Program;

                if (all)
                    program.AccessoryType = ProgramAccessoryType.NoAccessory;

                if (program.IsAvailable)
                {
                    // The offset write selects which table entry the following Read returns, so
                    // these two awaits must stay in this order.
                    await proximityOffset.SetProximityPairingTableOffset((byte) type);
                    await proximityTable.Read();
                    var accType = proximityTable.GetAccessoryType();
                    // Only accessory types defined in ProgramAccessoryType change the program; any
                    // other value leaves its category and type as they were.
                    if (Enum.IsDefined(typeof (ProgramAccessoryType), (int)accType))
                    {
                        program.Category = ProgramCategory.DeviceStreamer;
                        program.AccessoryType = (ProgramAccessoryType) accType;
                    }
                }

                type++;
            }
        }

        /// <summary>
        /// Stores whether the BTB pairing-table entry holds a BTB-type accessory.
        /// </summary>
        internal async Task ReadBTBPaired()
        {
            hearingInstrument.IsBTBPaired = await ReadRCOrBTB(HIProximityPairingOffset.BTB);
        }

        /// <summary>
        /// Stores whether the remote-control pairing-table entry holds a remote-control or RF USB
        /// accessory.
        /// </summary>
        internal async Task ReadRemoteControlPaired()
        {
            hearingInstrument.IsRemoteControlPaired = await ReadRCOrBTB(HIProximityPairingOffset.RemoteControl);
        }

        /// <summary>
        /// Selects the pairing-table entry for the given offset and reads its accessory type.
        /// Returns true only when the type matches the offset asked for: BTB_LINK or BTB_VOLUME
        /// under the BTB offset, or REMOTE_CTRL or RF_USB under the RemoteControl offset. A BTB
        /// type read at the RemoteControl offset, an undefined value, or any other defined type
        /// gives false.
        /// </summary>
        internal async Task <bool> ReadRCOrBTB(HIProximityPairingOffset type)
        {
            var proximityOffset = await hiPlatform.Get<GNProximityPairingOffset>();
            var proximityTable = await hiPlatform.Get<GNProximityPairingTable>();

            await proximityOffset.SetProximityPairingTableOffset((byte)type);
            await proximityTable.Read();
            var accType = proximityTable.GetAccessoryType();
            if (Enum.IsDefined(typeof(HIProximityPairingAccessoryType), (int)accType))
            {
                switch ((HIProximityPairingAccessoryType) accType)
                {
                   case HIProximityPairingAccessoryType.BTB_LINK:
                   case HIProximityPairingAccessoryType.BTB_VOLUME:
                       return HIProximityPairingOffset.BTB == type;
                    case HIProximityPairingAccessoryType.REMOTE_CTRL:
                    case HIProximityPairingAccessoryType.RF_USB:
                        return HIProximityPairingOffset.RemoteControl == type;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a raw category number to ProgramCategory. Values outside the enum become NoDevice,
        /// so a category of 999 yields NoDevice.
        /// </summary>
        internal ProgramCategory ToCategory(int category)
        {
            if (Enum.IsDefined(typeof(ProgramCategory), category))
            {
                return (ProgramCategory)category;
            }
            return ProgramCategory.NoDevice;
        }

        /// <summary>
        /// Reads program data and advances ConnectingProgress over the last pct of the 0 to 1
        /// range. With all set, it first refreshes instrument info and reads algorithm status and
        /// the datalog area. It then reads each fitted program's name, category, input mode,
        /// environment and TSG flag, plus standard features. Otherwise it only updates Satisfy
        /// progress while Satisfy is active and re-reads fitted program names.
        /// </summary>
        internal async Task ReadAndHandlePrograms(bool all, float pct)
        {
            if (all)
            {
                await ReadHearingInstrumentInformation();
            }

            // Each property is looked up once from root. The values they return come from the Read
            // calls below or from whatever is already cached.
            var fittingId = root.Lookup<GNLastFittedID>();
            var fittedPrograms = root.Lookup<GNFittedPrograms>();
            var programNameSelector = root.Lookup<GNProgramNameSelector>();
            var programName = root.Lookup<GNProgramName>();
            var category = root.Lookup<GNProgramCategory>();
            var environment = root.Lookup<GNProgramEnvironmentID>();
            var inputMode = root.Lookup<GNInputMode>();
            var allStandardFeatures = root.Lookup<GNAllStdFeatures>();
            var fittedProgramsFlag = fittedPrograms.GetFittedPrograms();
            var swallowfix = allStandardFeatures?.GetAllStdFeatures();
            var criticalAlgoStatus = root.Lookup<GNCriticalAlgoStatus>();
            var datalogArea = root.Lookup<GNReadDatalogAreaResult>();
            var remoteCtrl = root.Lookup<GNRemoteCtrl>();

            if (all)
            {
                // pct2 is half the share, so the status read reports progress from 1 - pct to 1 -
                // pct + pct2. With pct 0.25 that range is 0.75 to 0.875.
                var pct2 = pct / 2.0f;
                await
                    hiPlatform.Read(new IHIProperty[] { criticalAlgoStatus , datalogArea },
                        (p, c, t) => { hearingInstrument.ConnectingProgress = (1 - pct) + (pct2 * c / t); });

                // LastFittedId is taken from fittingId's current value; this method does not read
                // fittingId itself.
                hearingInstrument.LastFittedId = fittingId.GetLastFittedID();

                // iPhone GainInfo status is read in the same request
                if (hiPlatform.InterfaceType == HIInterfaceType.ROCFP2)
                {
                    // Only ROCFP2 exactly takes the gain-handler flag from the status property.
                    // Every other interface type is treated as enabled.
                    hearingInstrument.GainInfoEnabled = criticalAlgoStatus.GetIPhoneGainHandlerEnabled(0);
                }
                else
                {
                    hearingInstrument.GainInfoEnabled = true;
                }

                // Satisfy is tracked only below ROCL2. A missing datalog property, or a newer
                // interface, gives short.MaxValue (32767), the same value that ends Satisfy
                // further down.
                if (hiPlatform.InterfaceType < HIInterfaceType.ROCL2)
                {
                    hearingInstrument.SatisfyActivated = criticalAlgoStatus.GetSatisfyEnabled(0);
                    hearingInstrument.SatisfyProgress = datalogArea != null ? datalogArea.GetSatisfyProgressLocal() : (ushort) short.MaxValue;
                }
                else
                {
                    hearingInstrument.SatisfyActivated = false;
                    hearingInstrument.SatisfyProgress = (ushort) short.MaxValue;
                }
                // RFT and RFU default to false when the remote-control property is absent.
                hearingInstrument.IsRFTEnabled = remoteCtrl != null ? remoteCtrl.GetRFTEnabled() : false;
                hearingInstrument.IsRFUEnabled = remoteCtrl != null ? remoteCtrl.GetRFUEnabled() : false;

                // pct grows by pct2 before the program loop. With pct 0.25 it becomes 0.375, and
                // the loop's progress then runs from 0.625 + 0.375/N up to 1.0 for N flags.
                pct += pct2;
            }
            else if (hearingInstrument.SatisfyActivated)
            {
                // On a light read, Satisfy progress is refreshed only while Satisfy is active.
                // Reaching 32767 or more switches it off, so later light reads stop reading the
                // datalog area.
                await hiPlatform.Read(new IHIProperty[] { datalogArea });
                hearingInstrument.SatisfyProgress =  datalogArea != null ? datalogArea.GetSatisfyProgressLocal() : (ushort) short.MaxValue;
                if (hearingInstrument.SatisfyProgress >= short.MaxValue)
                    hearingInstrument.SatisfyActivated = false;
            }

            if (all)
            {
                // On a full read, fitted programs are first applied with the extra false argument,
                // and native environment IDs are set across every flag index. The regular apply
                // below runs on both paths.
                hearingInstrument.ApplyFittedPrograms(fittedProgramsFlag, false);
                ApplyNativeEnvironmentId(fittedProgramsFlag, environment, 0, fittedProgramsFlag.FlagCount);
            }

            hearingInstrument.ApplyFittedPrograms(fittedProgramsFlag);

            // Standard features are taken from the cached all-features value only on a full read
            // for interfaces newer than ROCL1. Otherwise stdFeatures stays null and the loop
            // leaves program features untouched.
            StandardFeaturesBLE[] stdFeatures = null;
            if (hiPlatform.InterfaceType > HIInterfaceType.ROCL1)
            {
                stdFeatures = all ? allStandardFeatures.GetAllStdFeatures() : null;
            }
            var completed = 0;
            // Walks every flag index. Unfitted programs skip the device reads but still count
            // toward progress. With all false, pct 0.5 and 16 flags, progress steps from 0.53125
            // up to 1.0.
            for (var k= 0; k < fittedProgramsFlag.FlagCount; k++)
            {
                Program program = hearingInstrument.GetProgramForIndex((ProgramIndex) k) as Program;
                if (fittedProgramsFlag[k])
                {
                    // The selector picks which program the next name and category reads refer to.
                    // It must be written before the Read, and the values must be taken before the
                    // next iteration changes it.
                    await
                        programNameSelector.SetProgramNameSelector
                            ((byte) k);
                    if (all)
                    {
                        await hiPlatform.Read(new IHIProperty[] { programName, category });
                    }
                    else
                    {
                        await hiPlatform.Read(new IHIProperty[] { programName });
                    }
                    program.SetFittedName(programName.GetProgramName());
                    if (all)
                    {
                        // Input mode, environment and TSG values are looked up by program index
                        // from properties read earlier, not through the selector.
                        program.Category = ToCategory(category.GetProgramCategory());
                        program.InputMode = (ProgramInputMode)inputMode.GetInputMode((byte) k);
                        ApplyNativeEnvironmentId(fittedProgramsFlag, environment, k, 1);
                        program.TSGEnabled = criticalAlgoStatus.GetTSGEnabled((byte) k);

                        logger.Trace("{0} : {1} ({2}) [{3}]", k, programName.GetProgramName(),
                                     category.GetProgramCategory(), environment.GetProgramEnvironmentID((byte) k));
                    }
                    else
                    {
                        logger.Trace("{0} : {1}", k, programName.GetProgramName());
                    }
                }

                if (stdFeatures != null && k < stdFeatures.Length)
                {
                    // Default and current standard features are set to the same instance.
                    program.DefaultStandardFeatures = new StandardFeatures(stdFeatures[k]);
                    program.StandardFeatures = program.DefaultStandardFeatures;
                }
                
                completed++;
                hearingInstrument.ConnectingProgress = (1 - pct) + (pct * completed / fittedProgramsFlag.FlagCount);
            }
        }

        /// <summary>
        /// Batch-reads the given properties, reporting progress through the callback, then pipes
        /// each one into the model in array order.
        /// </summary>
        public async Task ReadProperties(IHIProperty[] toRead, HIProgressReading progress)
        {
            await hiPlatform.Read(toRead, progress);
            foreach (var property in toRead)
            {
                HIPlatformPiping.PipeToModelInstrument(root, property, hearingInstrument);
            }
        }

        /// <summary>
        /// Loads instrument state after a connection. It first captures the cached programs
        /// version, fitted programs, last fitted ID and firmware revision, then reads readable
        /// properties, with progress 0 to 0.5. If the last fitted ID or firmware changed, the
        /// model's ID differs, or all is set, every fitting property is read (plus firmware
        /// properties on a firmware change) and programs are fully reloaded. Otherwise program
        /// names are reloaded only when programs version or fitted programs changed. Product
        /// rejections propagate; other exceptions are logged and swallowed.
        /// </summary>
        public async Task Connected(bool all = false)
        {
            try
            {
                // BeginUpdating and IsBatchUpdating bracket the whole load, and the finally block
                // always ends both, even when a read throws.
                NotifyPropertyChangedBase.BeginUpdating();

                hearingInstrument.IsBatchUpdating = true;

                var stamp = DateTime.Now;

                // Receiver-in-ear support is decided only by whether root contains
                // GNRieDetectData.
                hearingInstrument.IsReceiverInEarSupported = root.Lookup<GNRieDetectData>() != null;

                var programsVersion = root.LookupProperty(typeof (GNAvailableProgramsVersion));
                var fittedPrograms = root.LookupProperty(typeof (GNFittedPrograms));
                var lastFittingID = root.LookupProperty(typeof (GNLastFittedID));
                var firmwareRW = root.LookupProperty(typeof(DevInfoFWRevision));

                // A value is decoded only when the cache holds exactly 4 bytes (8 for the last
                // fitted ID). Otherwise 0 is used, so a missing property compares equal to another
                // missing one.
                var pvid = programsVersion != null && programsVersion.CachedValue != null &&
                           programsVersion.CachedValue.Length == 4
                    ? (int) BitConverter.ToUInt32(programsVersion.CachedValue, 0)
                    : 0;
                var fp = fittedPrograms != null && fittedPrograms.CachedValue != null &&
                         fittedPrograms.CachedValue.Length == 4
                    ? (int) BitConverter.ToUInt32(fittedPrograms.CachedValue, 0)
                    : 0;
                var lfid = lastFittingID != null && lastFittingID.CachedValue != null &&
                           lastFittingID.CachedValue.Length == 8
                    ? BitConverter.ToInt64(lastFittingID.CachedValue, 0)
                    : 0;
                // An empty string means no firmware revision was cached before this connect.
                var fwid = firmwareRW != null && firmwareRW.CachedValue != null &&
                           firmwareRW.CachedValue.Length != 0
                    ? StringProperty.GetStringFromBytes(firmwareRW.CachedValue)
                    : "";

                //Set state to be connecting
                hearingInstrument.State = HearingInstrumentState.Connecting;
                
                // Progress restarts at 0. The following read skips properties with strategy
                // OnlyOnRequest and takes the other readable ones only when they are uncached or
                // their strategy is None. Cached Fitting and Firmware properties are therefore
                // left for the branch below.
                hearingInstrument.ConnectingProgress = 0;

                

                //read all readable properties
                await
                    ReadProperties(root.Map((p, e) => e.Readable && p.Strategy != HICachedPropertyStrategy.OnlyOnRequest && (p.CachedValue == null || p.Strategy == HICachedPropertyStrategy.None)).ToArray(),
                                  (p, c, t) => { hearingInstrument.ConnectingProgress = (float) 0.5*c/t; });

                // fullAccessoryRead controls whether ReadAccessories resets and re-reads every
                // pairing; shouldApplyStandardFeatures controls the ReadStandardFeatures pass.
                var fullAccessoryRead = false;
                var shouldApplyStandardFeatures = true;

                var fwidnew = firmwareRW != null && firmwareRW.CachedValue != null &&
                           firmwareRW.CachedValue.Length != 0
                    ? StringProperty.GetStringFromBytes(firmwareRW.CachedValue)
                    : "";
                // A firmware change counts only when a revision was cached before this read, so a
                // first connection with an empty cache does not trigger it.
                var firmwareChanged = (fwid != "" && fwid != fwidnew);
                var lfidnew = lastFittingID != null && lastFittingID.CachedValue != null &&
                           lastFittingID.CachedValue.Length == 8
                    ? BitConverter.ToInt64(lastFittingID.CachedValue, 0)
                    : 0;
                // The model's LastFittedId is compared as a signed value. After attach invalidates
                // it to UInt64.MaxValue, it casts to -1, which forces this branch unless the
                // device itself reports -1.
                if (lfid != lfidnew || (long) hearingInstrument.LastFittedId != lfidnew || all || firmwareChanged)
                {
                    logger.Trace("Lastfitting ID Changed reading all fitting properties");
                    // The full program reload below already sets standard features, so the
                    // separate ReadStandardFeatures pass is skipped.
                    shouldApplyStandardFeatures = false;
                    
                    // On a firmware change, Firmware-strategy properties are re-read along with
                    // Fitting ones; otherwise only Fitting properties are re-read.
                    MapMethod filter;
                    if (firmwareChanged)
                        filter = (p, e) => e.Readable && (p.Strategy == HICachedPropertyStrategy.Fitting || p.Strategy == HICachedPropertyStrategy.Firmware);
                    else
                        filter = (p, e) => e.Readable && p.Strategy == HICachedPropertyStrategy.Fitting;

                    // Fitting reads report progress from 0.5 to 0.75, and ReadAndHandlePrograms
                    // gets the remaining 0.25.
                    await
                        ReadProperties(
                            root.Map(filter).ToArray(),
                            (p, c, t) => { hearingInstrument.ConnectingProgress = (float) 0.5 + (0.25f*c/t); });
                    await ReadAndHandlePrograms(true, 0.25f);
                    fullAccessoryRead = true;
                    // Records the device's new last fitted ID in the model.
                    hearingInstrument.LastFittedId = (ulong) lfidnew;
                }
                else
                {
                    // The values are decoded again after the read and compared with the snapshot
                    // taken before it. A change in programs version or fitted-program mask reloads
                    // names only, with progress from 0.5 to 1.
                    var id = programsVersion != null && programsVersion.CachedValue != null &&
                             programsVersion.CachedValue.Length == 4
                        ? (int) BitConverter.ToUInt32(programsVersion.CachedValue, 0)
                        : 0;
                    var p = fittedPrograms != null && fittedPrograms.CachedValue != null &&
                            fittedPrograms.CachedValue.Length == 4
                        ? (int) BitConverter.ToUInt32(fittedPrograms.CachedValue, 0)
                        : 0;
                    if ((id != pvid) || (p != fp))
                    {
                        await ReadAndHandlePrograms(false, 0.5f);
                    }
                }
                logger.Trace("Timing took {0}ms", (DateTime.Now.Subtract(stamp)).TotalMilliseconds);
                // State becomes Connected before standard features and accessories are read, so
                // those reads happen while the instrument already shows as connected.
                hearingInstrument.ConnectingProgress = 1;
                hearingInstrument.State = HearingInstrumentState.Connected;

                if (shouldApplyStandardFeatures)
                {
                    await ReadStandardFeatures();
                }
                
                // The lock keeps the offset-then-read pairs of one accessory pass from
                // interleaving with another Connected run.
                using (await _asyncLock.LockAsync())
                {
                    await ReadAccessories(fullAccessoryRead);
                }

                // Stores the property group once all reads are done.
                await HIPropertyGroupFactory.Store(root); //save! Now!

                if (hearingInstrument.IsReceiverInEarSupported is true)
                {
                    SetValueForHasActiveVent();
                }
                
                await hearingInstrument.ReadSupportedFeatures();
                // Model-to-device piping is subscribed only here, so model values assigned during
                // loading are not sent through Instrument_PropertyChanged.
                hearingInstrument.PropertyChanged += Instrument_PropertyChanged;
            }
            catch (DiscoveryAbortedProductInformationException)
            {
                // Rethrown so that a product rejection from ReadHearingInstrumentInformation
                // reaches the attach caller.
                throw;
            }
            catch (Exception e)
            {
                logger.Error("Caught unknown exception {0}", e);
            }
            finally
            {
                // Runs after every attempt, successful or not: updating ends, batch mode clears,
                // the owning model is signalled and alignment is checked.
                NotifyPropertyChangedBase.EndUpdating();

                hearingInstrument.IsBatchUpdating = false;
                var hmodel = (hearingInstrument.OwnerHS.OwnerHM as HearingModel);
                hmodel.TriggerSystemCompleted();
                hearingInstrument.OwnerHS.CheckAlignment();
            }
        }

        /// <summary>
        /// Sets HasActiveVent from the receiver-in-ear data. It is true only for an ActiveVent
        /// receiver when the checker data allows active vent, and false otherwise. Parsing and
        /// checker errors are logged by type and leave HasActiveVent unchanged.
        /// </summary>
        private void SetValueForHasActiveVent()
        {
            try
            {
                var receiverDataContent = ReceiverDataParser.Parse(hearingInstrument.ReceiverInEar);

                if (receiverDataContent.CurrentReceiverData.ReceiverType == ReceiverType.ActiveVent &&
                    HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.IsActiveVentSupported)
                    hearingInstrument.HasActiveVent = true;
                else
                    hearingInstrument.HasActiveVent = false;
            }
            catch (NotSupportedException exc)
            {
                logger.Warn(exc,"NotSupportedException caught in SetValueForHasActiveVent");
            }
            catch (CrcVerificationException ex)
            {
                logger.Error(ex,"CrcVerificationException caught in SetValueForHasActiveVent");
            }
            catch (Exception exc)
            {
                logger.Error(exc, "Exception caught in SetValueForHasActiveVent");
            }
        }
        
        /// <summary>
        /// Checks the platform flags in this order, so an instrument matching more than one gets
        /// the first literal. If none matches, NotImplementedException is thrown and escapes
        /// CreateBLEAdvertisementPackage.
        /// </summary>
        private string GetHardwarePlatformLiteral()
        {
            if (hearingInstrument.Info.IsP6)
            {
                return "C4.5";
            }
            if (hearingInstrument.Info.IsD1)
            {
                return "C5.0";
            }
            if (hearingInstrument.Info.IsAtLeastDooku2)
            {
                return "C6.0";
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Packs brand, receiver configuration and side into one byte. The brand byte goes in the
        /// high nibble, the low three bits of the configuration byte in bits 1 to 3, and bit 0 is 0
        /// for Left and 1 for any other side. Brand 3, configuration 5, right gives 0x30 | 0x0A | 1
        /// = 0x3B. Brand bits above the low four are lost in the byte cast.
        /// </summary>
        public byte CreateBranRecConfig()
        {
            var brandid = root.LookupProperty(typeof (GNDevInfoBrandID)).CachedValue; 
            var sideValue = (hearingInstrument.Side == HearingInstrumentSide.Left) ? 0 : 1;
            return (byte)((brandid[0] << 4) | ((brandid[1] & 0x07) << 1) | sideValue);
        }

        /// <summary>
        /// Builds the advertisement from model info and cached root values. DeviceReceiverConfig
        /// reverses the packing from CreateBranRecConfig: 0x3B shifted right by 1 is 0x1D, and
        /// masked with 0x07 that gives 5.
        /// </summary>
        public override BLEAdvertisementPackage CreateBLEAdvertisementPackage()
        {
            var brac = CreateBranRecConfig();
            var r = new BLEAdvertisementPackage
            {
                LastFittedId =
                    LastFittedIDUtility.ExtractTimestampFromLastFittedID(hearingInstrument.LastFittedId),
                CompleteLocalName = hiPlatform.Device.Name,
                Serialnumber =
                    ConvertSerialNoFromAscii2Hex(root.LookupProperty(typeof (DevInfoSerialNumber)).
                                                 CachedValue),
                IsLeftSide = hearingInstrument.Side == HearingInstrumentSide.Left,
                ProductId = hearingInstrument.Info.DeviceId,
                Brand = (byte) hearingInstrument.Info.ProductInfo.Brand,
                OwnNetworkId =
                    NetworkIDProperty.ReversedNetworkId(root.LookupProperty(typeof (GNOwnID)).CachedValue),
                OtherNetworkId =
                    NetworkIDProperty.ReversedNetworkId(root.LookupProperty(typeof (GNOtherID)).CachedValue),
                ConfigVersion =
                    HearingInstrumentInfo.ConvertFirmwareToConfigVersion(hearingInstrument.Info.FirmwareRevision),
                FirmwareVersion = HearingInstrumentInfo.GetFirmwareVersion(hearingInstrument.Info.FirmwareRevision),
                DeviceOptions =
                    BitConverter.ToUInt16(root.LookupProperty(typeof (GNDevInfoOptions)).CachedValue, 0),
                BranRecConfig = brac,
                DeviceReceiverConfig = (byte) ((brac >> 1) & 0x07),
                HardwarePlatform = GetHardwarePlatformLiteral(),
                RieDetectData = hearingInstrument.ReceiverInEar
            };
            return r;
        }

        /// <summary>
        /// Packs the first ten ASCII digits into five bytes, two digits per byte, with the first
        /// digit in the low nibble and the second in the high nibble. Digits 1 and 2 give 0x21. The
        /// input needs at least ten bytes, or indexing throws.
        /// </summary>
        private static byte[] ConvertSerialNoFromAscii2Hex(byte[] serialNo)
        {
            var iterations = 0;
            var outputLen = 5;
            var output = new byte[outputLen];
            do
            {
                var upper = serialNo[iterations*2] - '0';
                var lower = serialNo[iterations*2 + 1] - '0';
                output[iterations] = (byte)(upper | (lower << 4)); 
                iterations++;
            } while (iterations < outputLen);
            return output;
        }

        /// <summary>
        /// Sets NativeEnvironmentId for fitted programs at indices startIndex up to startIndex +
        /// length - 1. The environment property is indexed by fewer slots than there are programs:
        /// indices 0 to 4 map to themselves, 5 maps to 4, 6 to 8 map to 5, and 9 and above map to
        /// 6. So program 7 reads slot 5.
        /// </summary>
        private void ApplyNativeEnvironmentId(BitVector fittedProgramsFlag,
            GNProgramEnvironmentID environment, int startIndex, int length)
        {
            for (int k = startIndex; k < startIndex + length; k++)
            {
                var program = hearingInstrument.GetProgramForIndex((ProgramIndex) k) as Program;
                if (fittedProgramsFlag[k])
                {
                    var idx = k;
                    if (k == 5)
                    {
                        idx = 4;
                    }
                    else if (k >= 6 && idx <= 8)
                    {
                        idx = 5;
                    }
                    else if (k >= 9)
                    {
                        idx = 6;
                    }
                    program.NativeEnvironmentId = environment.GetProgramEnvironmentID((byte) idx);
                }
            }
        }


        #region HI handling

        /// <summary>
        /// Wires a model instrument to a platform and runs Connected. A device UUID different from
        /// the stored one means a full read: all is set and the last fitted ID is invalidated, so
        /// Connected's comparison also fails. Listeners are removed before being added so repeated
        /// attaches do not stack them. Product rejections propagate; other exceptions are logged
        /// and swallowed.
        /// </summary>
        public override async Task AttachHearingInstrumentToHIPlatform(IHearingInstrument iinstrument, IHIPlatform iplatform, bool skipSecurityStatusCheckParam, TrustedBondInformation? trustedBondInformationParam = null)
        {
            try
            {
                // Waits until the persistence manager singleton is available before anything else
                // runs.
                await Singleton.Get<IPersistenceManager>();
                hearingInstrument = iinstrument as HearingInstrument;
                if (hearingInstrument.UUID != iplatform.Device.UUID.ToString())
                {
                    //Invalidate the lastFittedID 
                    hearingInstrument.LastFittedId = UInt64.MaxValue;
                }
                // all compares the UUIDs before the next line overwrites the stored one; after
                // that assignment they would always match.
                var all = hearingInstrument.UUID != iplatform.Device.UUID.ToString();
                hearingInstrument.UUID = iplatform.Device.UUID.ToString(); //Set uuid already at this stage

                hiPlatform = iplatform;
                // root is replaced before Connected runs, since all cached comparisons and lookups
                // there go through it.
                root = await HIPropertyGroupFactory.GetForPlatform(hiPlatform, hearingInstrument);

                // Relies on hiPlatform and hearingInstrument being assigned above, because both
                // are dereferenced inside.
                RemoveHearingInstrumentListeners();

                hiPlatform.OnConnectionStateChanged += HiPlatform_OnConnectionStateChanged;

                hiPlatform.Device.OnDeviceBondStateChanged += HiDeviceOnBondStateChanged;
                
                hearingInstrument.RSSISubscriberCountChanged += HearingInstrumentRSSISubscriberCountChanged;

                hearingInstrument.OnGetAllGainDataArrayAsync += HearingInstrumentOnGetAllGainDataArrayAsync;
                hearingInstrument.OnGetADLInfoAsync += HearingInstrumentOnGetADLInfoAsync;
                hearingInstrument.OnGetChallengeResponseAsync += HearingInstrumentOnGetChallengeResponseAsync;
                hearingInstrument.OnGetDeviceHistoryRecordAsync += HearingInstrumentOnGetDeviceHistoryRecordAsync;
                hearingInstrument.OnApplyRemoteFineTuningPackageAsync += HearingInstrumentOnApplyRemoteFineTuningPackageAsync;


                // Invoked once directly so that the RSSI subscription and the bond state match the
                // current state without waiting for the first event.
                HearingInstrumentRSSISubscriberCountChanged(hearingInstrument, EventArgs.Empty);
                HiDeviceOnBondStateChanged(hiPlatform.Device);

                // Change notifications for notifying properties and for any GNGainData property
                // are piped into the model through HI_OnPropertyChanged.
                await hiPlatform.AddChangeListeners(
                    root.Map((p, e) => e.Notifying || e as GNGainData != null).ToArray(),
                    HI_OnPropertyChanged);

                // Connected sets Connecting again and moves the instrument to Connected on
                // success.
                hearingInstrument.State = HearingInstrumentState.Connecting;

                await Connected(all);
            }
            catch (DiscoveryAbortedProductInformationException)
            {
                throw;
            }
            catch (Exception e)
            {
                logger.Error("Caught unknown exception {0}", e);
            }
        }

        /// <summary>
        /// Removes the platform, device and model request handlers. Removing a handler that is not
        /// subscribed has no effect, so this is also called before subscribing.
        /// </summary>
        private void RemoveHearingInstrumentListeners()
        {
            hiPlatform.OnConnectionStateChanged -= HiPlatform_OnConnectionStateChanged;
            hiPlatform.Device.OnDeviceBondStateChanged -= HiDeviceOnBondStateChanged;
            hearingInstrument.OnGetAllGainDataArrayAsync -= HearingInstrumentOnGetAllGainDataArrayAsync;
            hearingInstrument.OnGetADLInfoAsync -= HearingInstrumentOnGetADLInfoAsync;
            hearingInstrument.OnGetChallengeResponseAsync -= HearingInstrumentOnGetChallengeResponseAsync;
            hearingInstrument.OnGetDeviceHistoryRecordAsync -= HearingInstrumentOnGetDeviceHistoryRecordAsync;
            hearingInstrument.OnApplyRemoteFineTuningPackageAsync -= HearingInstrumentOnApplyRemoteFineTuningPackageAsync;
        }

        /// <summary>
        /// Stops both piping directions and the request handlers. forget sets State to NotUsed;
        /// otherwise State becomes Paired.
        /// </summary>
        public override void DetachHearingInstrumentFromHIPlatform(bool forget)
        {
            //Remove property listeners on HearingInstrument
            RemoveHearingInstrumentListeners();
            hearingInstrument.PropertyChanged -= Instrument_PropertyChanged;

            if (forget)
            {
                hearingInstrument.State = HearingInstrumentState.NotUsed;
            }
            else
            {
                hearingInstrument.State = HearingInstrumentState.Paired;
            }
        }

        /// <summary>
        /// Called when the certificate property changes during the certificate write. It records
        /// that a response arrived, but not that the write succeeded.
        /// </summary>
        private void RftCertificatePropertyOnPropertyChangedDuringWriteRFTCertificate(IHIProperty property)
        {
            logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - RFT Certificate (during Write RFT Certificate)", hearingInstrument.Side);
            writeRFTCertificateTimedOut = false;
            writeRFTCertificateMRE.Set();
        }

        /// <summary>
        /// Called when the notify property changes during the certificate write. This is the only
        /// path that marks the certificate write as succeeded.
        /// </summary>
        private void RftNotifyPropertyOnPropertyChangedDuringWriteRFTCertificate(IHIProperty property)
        {
            logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - RFT Notify (during Write RFT Certificate)", hearingInstrument.Side);
            writeRFTCertificateSucceeded = true;
            writeRFTCertificateTimedOut = false;
            writeRFTCertificateMRE.Set();
        }

        /// <summary>
        /// Called when the notify property changes during the fitting-block write; it marks success
        /// and releases the wait.
        /// </summary>
        private void RftNotifyPropertyOnPropertyChangedDuringWriteRFTFittingBlock(IHIProperty property)
        {
            logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - RFT Notify (during Write RFT Fitting Block)", hearingInstrument.Side);
            writeRFTFittingBlockSucceeded = true;
            writeRFTFittingBlockMRE.Set();
        }

        /// <summary>
        /// RFT properties are fetched once and reused across calls.
        /// </summary>
        private GNRFTCertificate rftCertificateProperty;
        private GNRFTWrite rftWriteProperty;
        private GNRFTNotify rftNotifyProperty;
        /// <summary>
        /// Signal and flags for the certificate write. TimedOut is set true before each write and
        /// cleared by either handler. After the wait, succeeded means notify fired; not succeeded
        /// and not timed out means only the certificate property changed; timed out means neither
        /// fired within 30 seconds.
        /// </summary>
        private ManualResetEvent writeRFTCertificateMRE = new ManualResetEvent(false);
        private bool writeRFTCertificateSucceeded = false;
        private bool writeRFTCertificateTimedOut = false;
        /// <summary>
        /// Success flag for the fitting-block write; only the notify handler sets it.
        /// </summary>
        private bool writeRFTFittingBlockSucceeded = false;
        private ManualResetEvent writeRFTFittingBlockMRE = new ManualResetEvent(false);

        private ManualResetEvent waitForHIDisconnectedMRE;
        /// <summary>
        /// Created on first use and reused afterwards; it is Reset before each wait.
        /// </summary>
        private ManualResetEvent WaitForHIDisconnectedMRE
        {
            get
            {
                if (this.waitForHIDisconnectedMRE == null)
                {
                    this.waitForHIDisconnectedMRE = new ManualResetEvent(false);
                }
                return this.waitForHIDisconnectedMRE;
            }
        }

        /// <summary>
        /// Signals the reboot wait when the model's State property changes to anything other than
        /// Connected.
        /// </summary>
        private void HearingInstrumentOnPropertyChangedWaitForHIDisconnected(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName<HearingInstrumentState>(() => this.hearingInstrument.State) && this.hearingInstrument.State != HearingInstrumentState.Connected)
            {
                this.WaitForHIDisconnectedMRE.Set();
            }
        }

        /// <summary>
        /// Attaches the device RSSI handler when the first subscriber appears and detaches it when
        /// the count drops to zero. Moves between positive counts change nothing.
        /// </summary>
        private void HearingInstrumentRSSISubscriberCountChanged(object sender, EventArgs e)
        {
            if (!rssiListenerAtached && hearingInstrument.RSSISubscriberCount > 0)
            {
                rssiListenerAtached = true;

                hiPlatform.Device.OnRSSIReceived += HiDeviceOnRSSIReceived;
            }
            else if (rssiListenerAtached && hearingInstrument.RSSISubscriberCount == 0)
            {
                hiPlatform.Device.OnRSSIReceived -= HiDeviceOnRSSIReceived;
                rssiListenerAtached = false;
            }
        }

        /// <summary>
        /// The cast truncates toward zero, so -67.8 becomes -67.
        /// </summary>
        private void HiDeviceOnRSSIReceived(IBLEDevice device, float rssiValue)
        {
            ApplyHearingInstrumentRSSI((int) rssiValue);
        }

        /// <summary>
        /// Checks the current state of the underlying BLE lib and uses this information to update the derived LLBondState
        /// property on the HI.
        /// </summary>
        /// <param name="device"></param>
        private void HiDeviceOnBondStateChanged(IBLEDevice device)
        {
            // Reads the bond state from hiPlatform.Device rather than from the device argument.
            // Any state other than Bonded maps to Unbonded.
            if (hiPlatform.Device.BondedState == BLEBondState.Bonded)
            {
                hearingInstrument.LLBondState = HILLBondState.Bonded;
            }
            else
            {
                hearingInstrument.LLBondState = HILLBondState.Unbonded;
            }
        }

        /// <summary>
        /// Model request handlers like this one fetch a platform property and return its result. On
        /// any failure they log it and return null, or ADLInfo.Default for ADL data, instead of
        /// throwing.
        /// </summary>
        private async Task<byte[]> HearingInstrumentOnGetAllGainDataArrayAsync()
        {
            try
            {
                var allGainDataProp = await hiPlatform.Get<GNAllGainData>();
                return await allGainDataProp.Read();
            }
            catch (Exception exc)
            {
                logger.Warn(exc, "Error getting all gain data array");
                return null;
            }
        }

        /// <summary>
        /// Passes the challenge to the cloud-login property and returns its response bytes.
        /// </summary>
        private async Task<byte[]> HearingInstrumentOnGetChallengeResponseAsync(byte[] challenge)
        {
            try
            {
                var cloudLoginProp = await hiPlatform.Get<GNCloudLogin>();
                return await cloudLoginProp.Challenge(challenge);
            }
            catch (Exception exc)
            {
                logger.Warn(exc, "Error getting HI Challenge");
                return null;
            }
        }

        /// <summary>
        /// Passes the challenge to the DHR property and returns the record bytes.
        /// </summary>
        private async Task<byte[]> HearingInstrumentOnGetDeviceHistoryRecordAsync(byte[] challenge)
        {
            try
            {
                var gnDHR = await hiPlatform.Get<GNDHR>();
                return await gnDHR.GetDHR(challenge);
            }
            catch (Exception exc)
            {
                logger.Warn(exc, "Error getting DHR");
                return null;
            }
        }

        /// <summary>
        /// Reads the ADL property, then wraps its timestamp and data.
        /// </summary>
        private async Task<ADLInfo> HearingInstrumentOnGetADLInfoAsync()
        {
            logger.Trace("HIPlatformBinding({0}) GetADLInfoAsync", hearingInstrument.Side);
            try
            {
                var adlData = await hiPlatform.Get<GNReadADL>();
                await adlData.Read();
                return new ADLInfo(adlData.Timestamp, adlData.Data);
            }
            catch (Exception exc)
            {
                logger.Warn(exc, "Error getting ADL");
                return ADLInfo.Default();
            }
        }

        /// <summary>
        /// Applies a remote fine-tuning package in stages, reporting progress. It validates the
        /// authentication package against this instrument (progress 0 to 0.05), then writes the
        /// certificate and waits for a notify (0.10). It streams the encrypted block and waits for
        /// a notify (0.10 to 0.90, then 0.95), then requests a reboot and waits for the instrument
        /// to leave Connected (1.00). Each failed stage throws its own exception, and cancellation
        /// is checked between stages and before each chunk.
        /// </summary>
        private async Task HearingInstrumentOnApplyRemoteFineTuningPackageAsync(
            byte[] rftInitialAuthenticationPackage, 
            byte[] encryptedFittingBlock, 
            IProgress<double> progressObserver = null,
            CancellationToken? token = null)
        {
            logger.Trace("HIPlatformBinding({0}) ApplyRemoteFineTuningPackageAsync RFTInitialAuthenticationPackage: {1} EncryptedFittingBlock: {2}", hearingInstrument.Side, rftInitialAuthenticationPackage, encryptedFittingBlock);

            if (progressObserver != null)
            {
                progressObserver.Report(0.00);
            }

            // Properties are refetched only while one of the cached ones is missing.
            if (rftCertificateProperty == null
                || rftWriteProperty == null
                || rftNotifyProperty == null)
            {
                rftCertificateProperty = await hiPlatform.Get<GNRFTCertificate>();
                rftWriteProperty = await hiPlatform.Get<GNRFTWrite>();
                rftNotifyProperty = await hiPlatform.Get<GNRFTNotify>();
            }

            if (progressObserver != null)
            {
                progressObserver.Report(0.05);
            }

            // If any RFT property is still null after fetching, the whole sequence is skipped and
            // the method returns after reporting 0.05, without an error.
            if (rftCertificateProperty != null
                && rftWriteProperty != null
                && rftNotifyProperty != null)
            {
                //Parse RFTInitialAuthenticationPackage
                RFTInitialAuthentication rftInitialAuthentication = null;
                // A parse error is only logged here; it then surfaces as the ArgumentException
                // below, together with missing fields.
                try
                {
                    rftInitialAuthentication = new RFTInitialAuthentication(rftInitialAuthenticationPackage);
                }
                catch (Exception exc)
                {
                    logger.Warn(exc, "HIPlatformBinding HearingInstrumentOnApplyRemoteFineTuningPackageAsync exception");
                }
                // The package must parse and carry an HIID and non-empty authentication data.
                if (rftInitialAuthentication == null || rftInitialAuthentication.HIID == null || rftInitialAuthentication.HiRFTAuthenticationDataLength == 0 || rftInitialAuthentication.HiRFTAuthenticationData == null)
                {
                    throw new ArgumentException("rftInitialAuthenticationPackage has wrong length or contains invalid data");
                }
                // The package must name this instrument's Bluetooth address and HIID; the HIIDs
                // are compared byte by byte.
                if (rftInitialAuthentication.BtAddress != this.hearingInstrument.Info.BluetoothAddress || !CompareByteArrays(rftInitialAuthentication.HIID, this.hearingInstrument.Info.HIID))
                {
                    throw new ArgumentException("rftInitialAuthenticationPackage is not intended for this hearing instrument");
                }

                //Write RFT Certificate
                rftNotifyProperty.OnPropertyChanged += RftNotifyPropertyOnPropertyChangedDuringWriteRFTCertificate;
                // Handlers are attached and flags reset before the write, so a response that
                // arrives during the write is not missed.
                rftCertificateProperty.OnPropertyChanged += RftCertificatePropertyOnPropertyChangedDuringWriteRFTCertificate;
                this.writeRFTCertificateSucceeded = false;
                this.writeRFTCertificateTimedOut = true;
                this.writeRFTCertificateMRE.Reset();
                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Write rft certificate", hearingInstrument.Side);

                await rftCertificateProperty.Write(rftInitialAuthentication.HiRFTAuthenticationData);

                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Awaiting write rft certificate response", hearingInstrument.Side);
                // Waits up to 30 seconds for either handler. The token is passed to Task.Run, and
                // cancellation is checked explicitly after the success check.
                await Task.Run(() => this.writeRFTCertificateMRE.WaitOne(TimeSpan.FromSeconds(30)), token.HasValue ? token.Value : CancellationToken.None);
                if (!writeRFTCertificateTimedOut)
                {
                    logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Received write rft certificate response", hearingInstrument.Side);
                }

                if (progressObserver != null)
                {
                    progressObserver.Report(0.10);
                }

                // Handlers are removed before the result is evaluated, so later notifications no
                // longer touch these flags.
                rftNotifyProperty.OnPropertyChanged -= RftNotifyPropertyOnPropertyChangedDuringWriteRFTCertificate;
                rftCertificateProperty.OnPropertyChanged -= RftCertificatePropertyOnPropertyChangedDuringWriteRFTCertificate;

                if (!this.writeRFTCertificateSucceeded)
                {
                    if (this.writeRFTCertificateTimedOut)
                    {
                        logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT certificate failed (timeout)", hearingInstrument.Side);
                    }
                    else
                    {
                        logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT certificate failed", hearingInstrument.Side);
                    }
                    throw new RFTCertificateException("Writing RFT certificate failed");
                }
                if (token.HasValue)
                    token.Value.ThrowIfCancellationRequested();
                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT certificate succeeded", hearingInstrument.Side);
                
                //Write encryptedFittingBlock
                rftNotifyProperty.OnPropertyChanged += RftNotifyPropertyOnPropertyChangedDuringWriteRFTFittingBlock;
                // The notify handler is attached before the first chunk, so a notify that arrives
                // during streaming already counts.
                this.writeRFTFittingBlockSucceeded = false;
                this.writeRFTFittingBlockMRE.Reset();
                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Write rft fitting block", hearingInstrument.Side);

                // Chunk size defaults to 176. When a device is present, the granted MTU minus the
                // 3-byte ATT header is used instead. A granted 185 gives 182-byte chunks, so a
                // 400-byte block goes out as 182, 182 and 36 bytes.
                UInt32 mtuSize = 176;
                if (hiPlatform != null && hiPlatform.Device != null)
                {
                    UInt32 newMtuSize = await hiPlatform.Device.RequestMTU(mtuSize);
                    mtuSize = newMtuSize - 3;
                }

                int bytesWritten = 0;
                while(bytesWritten < encryptedFittingBlock.Length)
                {
                    if (token.HasValue)
                        token.Value.ThrowIfCancellationRequested();

                    // Math.Min limits the last chunk to the bytes that remain.
                    int bytesToWrite = (int)Math.Min(mtuSize, encryptedFittingBlock.Length - bytesWritten);
                    var tmpArray = new byte[bytesToWrite];
                    Array.Copy(encryptedFittingBlock, bytesWritten, tmpArray, 0, bytesToWrite);
                    bytesWritten += bytesToWrite;
                    logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Number of rft fitting block bytes written so far: {1}" + bytesWritten, hearingInstrument.Side, bytesWritten);
                    await rftWriteProperty.Write(tmpArray);

                    // After the first 182 of 400 bytes, progress is 0.10 + 0.80 × 0.455 = 0.464.
                    if (progressObserver != null)
                    {
                        progressObserver.Report(0.10 + 0.80*((double)bytesWritten/(double)encryptedFittingBlock.Length));
                    }
                }

                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT fitting block completed", hearingInstrument.Side);
                if (token.HasValue)
                    token.Value.ThrowIfCancellationRequested();

                // Waits up to 30 seconds for the notify; without it the fitting-block write counts
                // as failed.
                await Task.Run(() => this.writeRFTFittingBlockMRE.WaitOne(TimeSpan.FromSeconds(30)), token.HasValue ? token.Value : CancellationToken.None);
                rftNotifyProperty.OnPropertyChanged -= RftNotifyPropertyOnPropertyChangedDuringWriteRFTFittingBlock;

                if (!this.writeRFTFittingBlockSucceeded)
                {
                    logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT fitting block failed", hearingInstrument.Side);
                    throw new RFTFittingBlockException("Writing RFT fitting block failed (write operation timed out)");
                }
                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT fitting block succeeded", hearingInstrument.Side);

                if (progressObserver != null)
                {
                    progressObserver.Report(0.95);
                }

                //Write reboot request
                //(expect BLE error)
                try
                {
                    // The reboot request is two zero bytes written to the RFT write property. A
                    // BLE error from this write is logged and the flow continues to the disconnect
                    // wait.
                    logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Rebooting hearing instrument", hearingInstrument.Side);

                    await rftWriteProperty.Write(new Byte[2]);
                }
                catch (BLEDeviceException bdc)
                {
                    logger.Warn(bdc, "HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Hearing instrument rebooted: {1}", hearingInstrument.Side, bdc.Message);
                }

                //Wait for hearing instrument to leave the Connected state
                if (this.hearingInstrument.State == HearingInstrumentState.Connected)
                {
                    // Waits up to 30000 ms for State to leave Connected; if it has already left,
                    // no wait happens. If State is still Connected afterwards,
                    // RFTRebootHIException is thrown.
                    this.hearingInstrument.PropertyChanged += HearingInstrumentOnPropertyChangedWaitForHIDisconnected;
                    this.WaitForHIDisconnectedMRE.Reset();
                    await Task.Run(() => WaitForHIDisconnectedMRE.WaitOne(30000), token.HasValue ? token.Value : CancellationToken.None);
                    this.hearingInstrument.PropertyChanged -= HearingInstrumentOnPropertyChangedWaitForHIDisconnected;

                    if (this.hearingInstrument.State == HearingInstrumentState.Connected)
                    {
                        logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Reboot HI failed", hearingInstrument.Side);
                        throw new RFTRebootHIException("Timeout while waiting for hearing instrument to start up after reboot");
                    }
                }

                if (token.HasValue)
                    token.Value.ThrowIfCancellationRequested();

                if (progressObserver != null)
                {
                    progressObserver.Report(1.00);
                }
            }
        }

        /// <summary>
        /// Returns true when both arrays have the same length and bytes, or when both are null. A
        /// single null gives false.
        /// </summary>
        private static bool CompareByteArrays(byte[] ba1, byte[] ba2)
        {
            if (ba1 != null && ba2 != null)
            {
                if (ba1.Length != ba2.Length)
                {
                    return false;
                }

                for (int i = 0; i < ba1.Length; i++)
                {
                    if (ba1[i] != ba2[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return (ba1 == null && ba2 == null);
        }

        /// <summary>
        /// Forwards model property changes to the device by property name. It is subscribed at the
        /// end of Connected and removed on connection loss and detach.
        /// </summary>
        private void Instrument_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            HIPlatformPiping.PipeToPhysicalInstrument(hiPlatform, hearingInstrument, e.PropertyName);
        }

        /// <summary>
        /// Selects the program's index and then writes its OriginalName, all under programlock. A
        /// BLE device error ends the call silently.
        /// </summary>
        private async Task SetProgramName(Program p)
        {
            using (await programlock.LockAsync())
            {
                try
                {
                    //No need to wait for the old one's writing to be done. it shouldn't take that long either.
                    var programNameSelector = await hiPlatform.Get<GNProgramNameSelector>();
                    var programName = await hiPlatform.Get<GNProgramName>();

                    await programNameSelector.SetProgramNameSelector((byte) p.Index);
                    await programName.SetProgramName(p.OriginalName);
                }
                catch (BLEDeviceException)
                {
                    //should not continue..
                    return;
                }
            }
        }

        /// <summary>
        /// Forwards device property notifications into the model through root.
        /// </summary>
        private void HI_OnPropertyChanged(IHIProperty property)
        {
            HIPlatformPiping.PipeToModelInstrument(root, property, hearingInstrument);
        }

        /// <summary>
        /// Connected starts a light load (all false). Connecting or Disconnecting marks the model
        /// Connecting, and Disconnected marks it Paired; both stop model-to-device piping. Errors
        /// are logged rather than rethrown, since this runs as an event handler.
        /// </summary>
        private void HiPlatform_OnConnectionStateChanged(IHIPlatform platform, HIPlatformConnectionState state)
        {
            try
            {
                logger.Trace("State {0} for {1}", state, platform.Device.UUID);

                if (state == HIPlatformConnectionState.Connected)
                {
                    // Not awaited: FireAndForgetSafeAsync lets Connected run in the background
                    // while the handler returns.
                    Connected().FireAndForgetSafeAsync();
                }
                else if (state == HIPlatformConnectionState.Connecting ||
                         state == HIPlatformConnectionState.Disconnecting)
                {
                    hearingInstrument.State = HearingInstrumentState.Connecting;
                    hearingInstrument.PropertyChanged -= Instrument_PropertyChanged;
                }
                else if (state == HIPlatformConnectionState.Disconnected)
                {
                    hearingInstrument.State = HearingInstrumentState.Paired;
                    hearingInstrument.PropertyChanged -= Instrument_PropertyChanged;
                }
            }
            catch (Exception exc)
            {
                logger.Warn(exc,"HiPlatform_OnConnectionStateChanged");
            }
        }

        #endregion


        /// <summary>
        /// Shared logger for all instances of this binding.
        /// </summary>
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIPlatformFastBinding>();
    }
}
