/*
 * OnCreate builds the app's object graph in one pass. Platform factories go into the Singleton
 * registry and service instances into the MvvmCross container. The app object is created in the
 * middle and initialized only after the connection-related services exist. Several instances are
 * registered under more than one interface, so each of those interfaces resolves to the same
 * object. The order matters because later steps read what earlier ones set: persistence comes
 * before settings, and the app-state manager comes before the activity service.
 */
using System;
using System.Globalization;
using System.IO;
using Android.App;
using Android.OS;
using BLE;
using BLE.Droid;
using Common;
using CyveZo.App.HI;
using CyveZo.App.Model.Droid.Managers;
using CyveZo.App.Model.Droid.PairingProvider;
using CyveZo.App.Model.Managers;
using CyveZo.App.Model.PairingProvider;
using CyveZo.App.Tracing;
using MvvmCross;
using MvvmCross.Plugin.JsonLocalization;
using Persistence;
using Persistence.Droid;
using SmartApp.Analytics.Interfaces;
using SmartApp.Analytics.Services;
using SmartApp.Core.Configuration;
using SmartApp.Core.Helpers;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services;
using SmartApp.Core.Services.ContentHandler;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Notifications;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using SmartApp.View.Droid.Services;
using SmartApp.View.Droid.Services.ContentHandler;
using SmartApp.View.Droid.Services.Locations;
using SmartApp.View.Droid.Services.Settings;
using SmartApp.ViewModel;

namespace SmartApp.Droid
{
    /// <summary>
    /// The start of the app: what the MvvmCross set-up of the Android head did. It installs the platform managers,
    /// registers the platform and core services, creates the app (which runs InitApp), loads the texts of the phone's
    /// language, starts Bluetooth and loads the Xamarin.Forms application (017), whose main page is the shell.
    /// </summary>
    public class MainActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials must get the activity before any of its APIs are used, such as
            // permissions or the current activity, so this runs first.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            var context = Android.App.Application.Context;

            // Set stores factories, and Get is read here through Result, which blocks until the
            // instance exists.
            Singleton.Set<IPersistenceManager>(new PersistenceDroidManagerFactory(context));
            Singleton.Set<IBLEManager>(new BLEDroidManagerFactory(context));
            // The lazy factory defers building the pairing provider until it is first requested.
            // By then the persistence manager registered above is available.
            Singleton.Set<IPairingProvider>(new LazySingletonFactory(() => new DroidPairingProvider(Singleton.Get<IPersistenceManager>().Result)));
            Singleton.Set<IAppStateManager>(new AppStateManagerFactory());
            Singleton.Set<IHIPlatformDeviceManager>(new HIPlatformDeviceManagerFactory());
            Singleton.Set<ITracer>(new LazySingletonFactory(() => NoopTracerFactory.Create()));
            Singleton.Set<Model.IConnectionManagerConfiguration>(new LazySingletonFactory(() => new ConnectionManagerConfiguration()));

            // One settings object serves three interfaces, so all of them see the same stored
            // values.
            var settingsService = new SettingsService(context, Singleton.Get<IPersistenceManager>().Result);
            Mvx.IoCProvider.RegisterSingleton<ISettingsService>(settingsService);
            Mvx.IoCProvider.RegisterSingleton<IAccountSettingsService>(settingsService);
            Mvx.IoCProvider.RegisterSingleton<IEnvironmentConfigurationService>(settingsService);
            Mvx.IoCProvider.RegisterSingleton<IExceptionTrackingService>(new ExceptionTrackingService());
            // Both repositories below share this folder, named after the package inside local
            // application data.
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), context.PackageName);
            Mvx.IoCProvider.RegisterSingleton<IProgramRepository>(new ProgramRepository(dataFolder));
            Mvx.IoCProvider.RegisterSingleton<ILocationRepository>(new LocationRepository(dataFolder));
            Mvx.IoCProvider.RegisterSingleton<IFeatureConfiguration>(new FeatureConfiguration(settingsService));
            Mvx.IoCProvider.RegisterSingleton<INotificationService>(new NotificationService());
            Mvx.IoCProvider.RegisterSingleton<IHtmlContentHandler>(new HtmlContentHandler(Assets));
            // The shared and Android-specific permission interfaces resolve to this one instance.
            var permissionService = new PermissionService();
            Mvx.IoCProvider.RegisterSingleton<IPermissionService>(permissionService);
            Mvx.IoCProvider.RegisterSingleton<IAndroidPermissionService>(permissionService);
            Mvx.IoCProvider.RegisterSingleton<ITrackingService>(new GoogleAnalyticsService());
            Mvx.IoCProvider.RegisterSingleton<IAppCenterAnalyticsService>(new AppCenterAnalyticsService());
            Mvx.IoCProvider.RegisterSingleton<IDeviceSettings>(new DeviceSettings());
            Mvx.IoCProvider.RegisterSingleton<IAppSettings>(new AppSettings(context, settingsService));
            Mvx.IoCProvider.RegisterSingleton<ILocationManagerService>(new LocationManagerService(context));
            Mvx.IoCProvider.RegisterSingleton<ICookieManagerHelper>(new CookieManagerHelper());
            Mvx.IoCProvider.RegisterSingleton<INotificationRepository>(new NotificationRepository());
            // The activity delegate subscribes to the app-state manager from the Singleton
            // registry as soon as it is constructed.
            Mvx.IoCProvider.RegisterSingleton<IApplicationActivityService>(
                new ApplicationActivityService(new AppActivityDelegate(Singleton.Get<IAppStateManager>().Result)));

            // Creation and Initialize are separate steps, so the services registered in between
            // already exist when Initialize runs.
            var app = new App(true, true);

            // The firmware update manager is passed as a function, so it is resolved from the
            // container when the service asks for it, not now.
            var connectionService = new ConnectionService(() => Mvx.IoCProvider.Resolve<Model.IFirmwareUpdateManager>());
            // One connection service answers four interfaces, and resolving any of them yields
            // this same instance.
            Mvx.IoCProvider.RegisterSingleton<IConnectionService>(connectionService);
            Mvx.IoCProvider.RegisterSingleton<IFirmwareUpdateService>(connectionService);
            Mvx.IoCProvider.RegisterSingleton<ISupportsDiagnostic>(connectionService);
            Mvx.IoCProvider.RegisterSingleton<ITrustedBondService>(connectionService);
            Mvx.IoCProvider.RegisterSingleton<IBadgeService>(new BadgeService());
            Mvx.IoCProvider.RegisterSingleton<IDetectionService>(new DetectionService(Mvx.IoCProvider.GetSingleton<IBLEManager>()));

            app.Initialize();
            // Texts load by the UI culture's name, for example "de-DE".
            Mvx.IoCProvider.Resolve<IMvxTextProviderBuilder>().LoadResources(CultureInfo.CurrentUICulture.Name);
            // From here on, activity lifecycle events reach the app-state manager, which drives
            // the foreground and background state.
            Application.RegisterActivityLifecycleCallbacks(new AppStateActivityLifecycleCallbacks(Mvx.IoCProvider.Resolve<IAppStateManager>()));
            // Bluetooth starts after all registrations and gets the connection state manager
            // through a function.
            connectionService.InitializeBle(() => Singleton.Get<IConnectionStateManager>().Result);
            // Constructing the forms application is enough; the instance is not kept.
            new SmartApp.Views.FormsApp();
        }
    }
}
