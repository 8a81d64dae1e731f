/*
 * Builds the app's services at startup. It reads three JSON files embedded in this assembly,
 * registers factories with Singleton and instances or types with the MvvmCross IoC provider, then
 * makes every Singleton manager type resolvable through that IoC provider. After that it starts
 * the app state manager, sets a default sound processor model and adjusts stored program icon
 * names. The order matters: PerformSystemSetup runs after every Singleton.Set call, so each type
 * set above is bridged, and the settings and program repository lookups run only after that
 * bridging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Common;
using Common.ErrorHandling;
using MvvmCross;
using MvvmCross.IoC;
using Newtonsoft.Json;
using CyveZo.App.HI.GATT;
using CyveZo.App.Model.Managers;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;

namespace SmartApp.Core
{
    /// <summary/>
    public class InitApp
    {
        /// <summary>
        /// Bare file names; InitOnConstructor adds the prefix "&lt;assembly name&gt;.Resources." to
        /// get the embedded resource name.
        /// </summary>
        private const string HEARING_INSTRUMENT_CHECKER_RESOURCE_NAME = "HearingInstrumentChecker.json";
        private const string DEMO_MODE_CONFIGURATION_RESOURCE_NAME = "DemoModeConfiguration.json";
        private const string PRESETS_RESOURCE_NAME = "PresetsRepository.json";

        /// <summary/>
        public static void InitOnConstructor(bool runningInDevice, bool runningOnDroid)
        {
            var assembly = typeof(InitApp).GetTypeInfo().Assembly;
            var assemblyName = assembly.GetName().Name;

            // For an assembly named SmartApp.Core this opens
            // "SmartApp.Core.Resources.HearingInstrumentChecker.json"; if no such resource exists,
            // GetManifestResourceStream returns null and the StreamReader constructor throws.
            var jsonStreamReader = new StreamReader(assembly.GetManifestResourceStream($"{assemblyName}.Resources.{HEARING_INSTRUMENT_CHECKER_RESOURCE_NAME}"));
            var connectivity = JsonConvert.DeserializeObject<Model.Connectivity>(jsonStreamReader.ReadToEnd());
            Model.HearingInstrumentCheckerJSON.LoadHearingInstrumentCheckerJson(connectivity);

            var demoModeConfigurationJson = new StreamReader(assembly.GetManifestResourceStream($"{assemblyName}.Resources.{DEMO_MODE_CONFIGURATION_RESOURCE_NAME}")).ReadToEnd();
            // The hearing model factory gets the raw demo-mode JSON text and
            // GetDemoModeProgramName as the callback that turns an environment id into a display
            // name.
            Singleton.Set<Model.IHearingModel>(new Model.HearingModelFactory(runningInDevice, runningOnDroid, demoModeConfigurationJson, GetDemoModeProgramName, new Model.HearingInstrumentCheckerFactory()));
            Singleton.Set<Model.IConnectionManager>(new Model.ConnectionManagerFactory());
            Singleton.Set<IConnectionStateManager>(new CyveZo.App.Model.Managers.ConnectionStateManager.ConnectionStateManagerFactory());
            Singleton.Set<IGATTDescriptionManager>(new BLENameManagerFactory());
            Singleton.Set<Model.Configuration.ConfigurationManager>(new Model.Configuration.ConfigurationManagerFactory(
                new Model.Configuration.ConfigurationData
                {
                    EndpointDiscoveryServiceUrl = "EndpointDiscoveryServiceUrl",
                    GnOsCloudEnvironment = "prd",
                    SubscriptionKeys = new Dictionary<string, string>
                    {
                        {"EU_KEYS", "abcdef1234567"},
                        {"US_KEYS", "abcdef1234567"},
                        {"AU_KEYS", "abcdef1234567"},
                        {"CN_KEYS", "abcdef1234567"},
                        {"LEGACY_KEYS", "abcdef1234567"}
                    }
                }));

            // The lambda delays creating the object until the factory invokes it, rather than
            // creating it here.
            Singleton.Set<Model.MobileDevice.IMobileDeviceCapabilities>(
                new LazySingletonFactory(() => new MobileDeviceCapabilities()));

            Singleton.Set<LogManager>(
                new LazySingletonFactory(() => new LogManager((IMessagePresenter)null)));

            // A single instance is built now and shared; RegisterType on the next line instead
            // makes a new FirmwareUpdateManager on each resolve.
            Mvx.IoCProvider.RegisterSingleton<ISystemConfiguration>(new SystemConfiguration(runningInDevice, runningOnDroid));
            Mvx.IoCProvider.RegisterType<Model.IFirmwareUpdateManager, Model.FirmwareUpdateManager>();

            var presetsJson = new StreamReader(assembly.GetManifestResourceStream($"{assemblyName}.Resources.{PRESETS_RESOURCE_NAME}")).ReadToEnd();
            Mvx.IoCProvider.RegisterSingleton<Services.Presets.IPresetRepository>(new Services.Presets.PresetRepository(presetsJson));

            Mvx.IoCProvider.RegisterSingleton<Services.INetworkActivityService>(new Services.NetworkActivityService());

            // Must follow every Singleton.Set above, since it walks
            // Singleton.ManagerTypesInstalled to expose those types through the IoC provider.
            PerformSystemSetup();

            SetInitialSoundProcessorModelSetupDependingOnAppVersion();

            //  The localization of Program names in the database was hardcoded.  We need to change the Program icon names to prevent crash caused by deleting the application from a Samsung device, and reinstalling.
            Mvx.IoCProvider.Resolve<IProgramRepository>().ModifyProgramIconNamesIfNeeded();
        }

        /// <summary>
        /// Maps an environment id to a fixed program name. Only id 111 looks at the accessory type:
        /// TV1 gives "TV1" and any other value gives "TV2". Ids that are not listed, such as 5,
        /// give null.
        /// </summary>
        private static string GetDemoModeProgramName(int unifiedEnvId, Model.ProgramAccessoryType accessoryType)
        {
            switch (unifiedEnvId)
            {
                case 1:
                    return "Everyday";
                case 2:
                    return "Noise";
                case 3:
                    return "Music";
                case 4:
                    return "Outdoor";
                case 12:
                    return "Lecture";
                case 110:
                    return "AccessorySpouseMic";
                case 111:
                    return accessoryType == Model.ProgramAccessoryType.TV1 ? "TV1" : "TV2";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Forces the initialization of all Managers at once.
        /// </summary>
        private static void PerformSystemSetup()
        {
            foreach (Type managerType in Singleton.ManagerTypesInstalled)
            {
                // Nothing is built here: Singleton.Get(...).Result is read the first time the type
                // is resolved. Each foreach iteration captures its own managerType, so every
                // lambda fetches its own type.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton(managerType, () => Singleton.Get(managerType).Result);
            }
            // Resolving IAppStateManager runs its lazy factory, so it is the first manager
            // actually constructed, and OnStart is called on it.
            Mvx.IoCProvider.Resolve<IAppStateManager>().OnStart();
        }

        private static void SetInitialSoundProcessorModelSetupDependingOnAppVersion()
        {
            var settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            // Both branches fill in Baha6Max only while the stored value is Undefined, so a model
            // the user already chose is kept.
            if (settingsService.IsReleaseVersionToChina)
            {
                if (settingsService.InitialSoundProcessorModelSetup == SoundProcessorModel.Undefined)
                {
                    settingsService.InitialSoundProcessorModelSetup = SoundProcessorModel.Baha6Max;
                }
            }
            else
            {
                //  Sound Processor List by Default (Baha6Max appears first on the list).  This is the default presented value to
                //  the user on the ManageProcessor screen.
                if (settingsService.InitialSoundProcessorModelSetup == SoundProcessorModel.Undefined)
                {
                    settingsService.InitialSoundProcessorModelSetup = SoundProcessorModel.Baha6Max;
                }
            }
        }
    }

    /// <summary>
    /// Mobile device capabilities for target app.
    /// </summary>
    public class MobileDeviceCapabilities : Model.MobileDevice.IMobileDeviceCapabilities
    {
        /// <summary/>
        public Model.MobileDevice.ConnectionMethod RequiredConnectionMethod => Model.MobileDevice.ConnectionMethod.BTLE;
    }
}
