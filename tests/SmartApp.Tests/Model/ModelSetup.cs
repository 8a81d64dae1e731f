using System;
using System.IO;
using BLE;
using BLE.Droid;
using Common;
using Common.ErrorHandling;
using CyveZo.App.HI;
using CyveZo.App.HI.GATT;
using CyveZo.App.Model.Droid.PairingProvider;
using CyveZo.App.Model.PairingProvider;
using CyveZo.App.Tracing;
using Model;
using Model.Configuration;
using Model.MobileDevice;
using Newtonsoft.Json;
using Persistence;
using Persistence.Droid;

namespace SmartApp.Tests.Model
{
    /// <summary>
    /// The managers as the app installs them: the platform's (persistence, BLE, pairing, HI platforms, tracer) and the
    /// model's, with the registrations and resources of SmartApp.Core's InitApp.
    /// </summary>
    public static class ModelSetup
    {
        /// <summary>
        /// Reads a resource embedded in SmartApp.Core under its Resources prefix. A missing name
        /// gives a null stream, and StreamReader then throws ArgumentNullException.
        /// </summary>
        private static string Resource(string name)
        {
            using var reader = new StreamReader(System.Reflection.Assembly.Load("SmartApp.Core").GetManifestResourceStream($"SmartApp.Core.Resources.{name}"));
            return reader.ReadToEnd();
        }

        /// <summary>InitApp's names of the demo programs by their unified environment id.</summary>
        private static string DemoProgramName(int unifiedEnvId, ProgramAccessoryType accessoryType) =>
            unifiedEnvId switch { 1 => "Everyday", 2 => "Noise", 3 => "Music", 4 => "Outdoor", _ => null };

        /// <summary>A fresh install: no settings stored yet.</summary>
        public static void Install()
        {
            var context = new Android.Content.Context();
            // This is Android's default preference file name; deleting it makes every Install a
            // fresh install.
            context.DeleteSharedPreferences(context.PackageName + "_preferences");
            Singleton.Set<IPersistenceManager>(new PersistenceDroidManagerFactory(context));
            Singleton.Set<IBLEManager>(new BLEDroidManagerFactory(context));
            // Resolved only when the pairing provider is first asked for, by which time
            // persistence is registered.
            Singleton.Set<IPairingProvider>(new LazySingletonFactory(() => new DroidPairingProvider(Singleton.Get<IPersistenceManager>().Result)));
            Singleton.Set<IHIPlatformDeviceManager>(new HIPlatformDeviceManagerFactory());
            Singleton.Set<ITracer>(new LazySingletonFactory(() => NoopTracerFactory.Create()));
            Singleton.Set<IConnectionManagerConfiguration>(new LazySingletonFactory(() => new SmartApp.Core.Configuration.ConnectionManagerConfiguration()));

            // Loaded into static state before the model factory that takes the checker factory is
            // registered.
            HearingInstrumentCheckerJSON.LoadHearingInstrumentCheckerJson(JsonConvert.DeserializeObject<Connectivity>(Resource("HearingInstrumentChecker.json")));
            Singleton.Set<IHearingModel>(new HearingModelFactory(true, true, Resource("DemoModeConfiguration.json"), DemoProgramName, new HearingInstrumentCheckerFactory()));
            Singleton.Set<IConnectionManager>(new ConnectionManagerFactory());
            Singleton.Set<IGATTDescriptionManager>(new BLENameManagerFactory());
            Singleton.Set<ConfigurationManager>(new ConfigurationManagerFactory(new ConfigurationData { EndpointDiscoveryServiceUrl = "EndpointDiscoveryServiceUrl" }));
            Singleton.Set<IMobileDeviceCapabilities>(new LazySingletonFactory(() => new SmartApp.Core.MobileDeviceCapabilities()));
            Singleton.Set<LogManager>(new LazySingletonFactory(() => new LogManager((IMessagePresenter)null)));
        }
    }
}
