/*
 * Builds, restores and saves a tree of hearing-instrument property holders for one platform.
 * HIPropertyGroup is a composite node: attaching, mapping and lookups are passed to its children
 * in array order, and the leaves are HICachedProperty instances.
 * HIPropertyGroupFactory.GetForPlatform first tries to deserialize a tree saved in user settings
 * under a key built from the device UUID and a cache version. If that fails, it builds the default
 * tree. Either way it attaches the platform and instrument before returning. Store writes a tree
 * back under the same key, so the tree must already have a platform attached.
 */
using Common.Logging;
using Newtonsoft.Json;
using Persistence;
using CyveZo.App.BLE;
using CyveZo.App.HI;
using CyveZo.App.HI.BaseTypes;
using CyveZo.App.HI.Device;
using CyveZo.App.HI.DevInfo;
using CyveZo.App.HI.Fit;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.App.Model.PlatformBinding.Pipes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Model
{
    /// <summary>
    /// Composite node of the property tree. Its Strategy and CachedValue are fixed no-ops, so a
    /// group never holds cached data of its own; all data lives in the leaf holders under it.
    /// </summary>
    internal class HIPropertyGroup : IPlatformHolder
    {
        /// <summary>
        /// Json.NET uses this constructor when it restores a saved tree, then fills Name and
        /// Children through their public setters.
        /// </summary>
        public HIPropertyGroup()
        {

        }

        /// <summary>
        /// The array passed in is stored as is and not copied, so later changes to it are seen by
        /// this group.
        /// </summary>
        public HIPropertyGroup(string name, IPlatformHolder[] holders)
        {
            this.name = name;
            this.holders = holders;
        }

        private string name;

        public string Name { get => name; set => name = value; }

        /// <summary>
        /// Not use for IPropertyGroups
        /// </summary>
        public HICachedPropertyStrategy Strategy { get => HICachedPropertyStrategy.None; set { } }

        private IPlatformHolder[] holders;

        /// <summary>
        /// Reads and writes the same array as the constructor. If it is null, AttachPlatform, Map,
        /// Lookup and LookupProperty throw when they enumerate it.
        /// </summary>
        public IPlatformHolder[] Children { get => holders; set => holders = value; }

        /// <summary>
        /// Not use for IPropertyGroups
        /// </summary>
        public byte[] CachedValue { get => null; set { } }

        private IHIPlatform platform;
        /// <summary>
        /// Stays null until AttachPlatform runs. A restored tree also starts without it, because
        /// the property has no setter for deserialization to use.
        /// </summary>
        public IHIPlatform Platform => platform;

        private HearingInstrument instrument;

        /// <summary>
        /// Children are attached one after another, and each call is awaited before the next
        /// starts. If one child throws, the remaining children stay unattached and the exception
        /// reaches the caller.
        /// </summary>
        public async Task AttachPlatform(IHIPlatform hiPlatform, HearingInstrument instrument)
        {
            this.platform = hiPlatform;
            this.instrument = instrument;
            foreach(var h in holders)
            {
                await h.AttachPlatform(platform, instrument);
            }
        }

        /// <summary>
        /// Flattens the tree depth first in child order. Each child decides which properties it
        /// contributes for the given mapMethod, and a group adds none of its own.
        /// </summary>
        public List<IHIProperty> Map(MapMethod mapMethod)
        {
            var properties = new List<IHIProperty>();
            foreach (var i in holders)
                properties.AddRange(i.Map(mapMethod));
            return properties;
        }

        /// <summary>
        /// Depth-first search that returns the first non-null match. If two leaves answer for the
        /// same S, the later one is never reached. Returns null when no child matches.
        /// </summary>
        public S Lookup<S>()
            where S : class, IHIProperty
        {
            foreach (var i in holders)
            {
                var result = i.Lookup<S>();
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Same first-match search as Lookup, but keyed by a runtime Type, and it returns the
        /// holder rather than a typed property.
        /// </summary>
        public IPlatformHolder LookupProperty(Type t)
        {
            foreach (var i in holders)
            {
                var r = i.LookupProperty(t);
                if (r != null)
                    return r;
            }
            return null;
        }

        /// <summary>
        /// Empty on purpose for groups: a change notification reaching a group has no effect and is
        /// not passed on to the children.
        /// </summary>
        public void ValueChanged()
        {
        }
    }

    internal static class HIPropertyGroupFactory
    {
        /// <summary>
        /// Part of every cache key. Changing it makes previously saved trees unreachable, because
        /// lookups then use a different key and fall back to the default tree.
        /// </summary>
        private const int CacheVersion = 3;

        /// <summary>
        /// Returns the saved tree for this device when one can be read. Otherwise it returns a new
        /// default tree. In both cases the platform and instrument are attached before the tree is
        /// returned.
        /// </summary>
        internal async static Task<IPlatformHolder> GetForPlatform(IHIPlatform platform, HearingInstrument instrument)
        {
            var settings = await Common.Singleton.Get<IPersistenceManager>();
            HIPropertyGroup root = null;
            // A null result means nothing has been stored under this device's key yet.
            string json = settings.GetUserSettingAsString(GetCacheNameForPlatform(platform));
            if (json != null)
            {
                logger.Debug(json);
                try
                {
                    // TypeNameHandling.Auto matches the setting used in Store, so the $type
                    // entries written for Children elements bring back the concrete holder types.
                    // A parse or type error is logged and swallowed, leaving root null.
                    root = JsonConvert.DeserializeObject<HIPropertyGroup>(json, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto } );
                } catch(Exception ex)
                {
                    logger.Error(ex, "Error in GetForPlatform");
                }
            }
            // This fallback also covers stored JSON that is the literal null, which deserializes
            // without error to a null root.
            if (root == null)
                root = CreateForPlatform(platform);
            // This call is required for restored trees too, since their platform and instrument
            // are not restored from JSON.
            await root.AttachPlatform(platform, instrument);
            return root;
        }

        internal async static Task Store(this IPlatformHolder holder)
        {
            var settings = await Common.Singleton.Get<IPersistenceManager>();
            // Overwrites any earlier entry for the same device. It reads holder.Platform to build
            // the key, so a holder that was never attached fails here.
            settings.SetUserSetting(
                GetCacheNameForPlatform(holder.Platform), 
                JsonConvert.SerializeObject(
                    holder, 
                    new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented, TypeNameHandling = TypeNameHandling.Auto }));
        }

        internal static string GetCacheNameForPlatform(IHIPlatform platform)
        {                                                           
            // For a device whose UUID prints as U, the key is "cache.U.3". Devices with different
            // UUIDs never share an entry.
            return $"cache.{platform.Device.UUID.ToString()}.{CacheVersion}";
        }


        private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(HIPropertyGroupFactory));

        /// <summary>
        /// Builds the default tree: a root named after the platform's interface type with five
        /// named subgroups of cached properties, each given its own caching strategy. Calling it
        /// twice gives two separate trees that share no holders.
        /// </summary>
        internal static HIPropertyGroup CreateForPlatform(IHIPlatform platform)
        {
            return new HIPropertyGroup(platform.InterfaceType.ToString(), new IPlatformHolder[]
                    {
                        new HIPropertyGroup("Instrument information", new IPlatformHolder[]
                        {
                            new HICachedProperty<DevInfoSerialNumber>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<DeviceBTAddress>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<DeviceHIID>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<GNDevInfoDeviceID>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<GNDevInfoBrandID>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNDevInfoOptions>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<GNDevInfoProductID>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<GNDevInfoFamilyName>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<GNDevInfoPrivateLabelID>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<DevInfoFWRevision>(HICachedPropertyStrategy.None),
                            new HICachedProperty<DevInfoHWRevision>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<DevInfoManufacturerName>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<DevInfoModelNumber>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<DevInfoPnPID>(HICachedPropertyStrategy.Firmware),
                        }),
                        new HIPropertyGroup("Fitting information", new IPlatformHolder[]
                        {
                            new HICachedProperty<GNLastFittedID>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNLeftRight>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNOwnID>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNOtherID>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNEarPieceConfiguration>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNAudiograms>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNSpeechNoiseRatio>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNWordRecognition>(HICachedPropertyStrategy.OnlyOnRequest),
                        }),
                        new HIPropertyGroup("Fitting settings", new IPlatformHolder[]
                        {
                            new HICachedProperty<GNFittedPrograms>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNProgramNameSelector>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNProgramName>(HICachedPropertyStrategy.OnlyOnRequest),              
                            new HICachedProperty<GNInputMode>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNProgramCategory>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNProgramEnvironmentID>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNAttenuationDefaults>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<FitFittingData>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNProximityPairingOffset>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNProximityPairingTable>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNCriticalAlgoStatus>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNRemoteCtrl>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNAccessoryWhiteList>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNReadDatalogAreaResult>(HICachedPropertyStrategy.OnlyOnRequest)
                        }),
                        new HIPropertyGroup("Program state", new IPlatformHolder[]
                        {
                            new HICachedProperty<GNCurrentActiveProgram>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNMicAttenuation>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNStreamType>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNStreamStatus>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNStreamAttenuation>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNStreamBalanceStatus>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNUnmuteDefault>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNGainData>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNStdFeatures>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNRieDetectData>(HICachedPropertyStrategy.None),
                        }),
                        new HIPropertyGroup("Instrument state", new IPlatformHolder[]
                        {
                            new HICachedProperty<GNAvailablePrograms>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNAvailableProgramsVersion>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNHiState>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNBatteryLevel>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNPushButton>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNSecurityStatus>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNAllVolumes>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNAllGainData>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNAllStdFeatures>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNDebugInfo>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNHIType>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNLed>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNMelody>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNFactoryReset>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNActiveVent>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNFeatureSupport>(HICachedPropertyStrategy.None),
                        })
                    });
        }
    }
}
