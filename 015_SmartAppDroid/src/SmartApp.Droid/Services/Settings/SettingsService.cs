/*
 * Android implementation of the settings base class. It reads app and device facts from the
 * application context whenever a property is read, with nothing cached. The constructor passes the
 * persistence manager to the base class and then calls SetDefaultValuesIfNeeded. Version data
 * comes from the package manager, the build date from the application's manifest metadata, the
 * country from the SIM or the first system locale, and protection status from the keyguard
 * service.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.App;
using SmartApp.Core;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Services.Settings;
using Android.Content.PM;
using Persistence;

namespace SmartApp.View.Droid.Services.Settings
{
    /// <summary>
    /// Class to represent the Android device settings and preferences
    /// </summary>
    public class SettingsService : SettingsServiceBase
    {
        private readonly Context applicationContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsService"/> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="persistenceManager">The persistence manager.</param>
        public SettingsService(Context applicationContext, IPersistenceManager persistenceManager) : base(persistenceManager)
        {
            this.applicationContext = applicationContext;
            // Called after the base constructor and after the context is stored, so defaults are
            // written once both are in place.
            this.SetDefaultValuesIfNeeded();
        }

#region Properties

        public override string ApplicationBuildNumber
        {
            get
            {
               // From API 28 (P) LongVersionCode is used, which includes the major version part.
               // Older versions only have the int VersionCode.
               return ( Build.VERSION.SdkInt >= BuildVersionCodes.P ) ? applicationContext.PackageManager
                    .GetPackageInfo( applicationContext.PackageName , 0 )
                    .LongVersionCode.ToString() : applicationContext.PackageManager
                    .GetPackageInfo( applicationContext.PackageName , 0 )
                    .VersionCode.ToString();
            }
        }

        /// <summary>
        /// Gets the application build date.
        /// </summary>
        /// <value>The application build date.</value>
        public override Nullable<DateTime> ApplicationBuildDate
        {
            get
            {
                // Reads a string from the manifest metadata and parses it with the current
                // culture. A missing or unparseable value makes DateTime.Parse throw instead of
                // returning null.
                return DateTime.Parse(
                    (string)applicationContext.PackageManager
                        .GetApplicationInfo( applicationContext.PackageName , PackageInfoFlags.MetaData )
                        .MetaData.Get( "baha.build.date" ));
            }
        }
        public override string ApplicationVersion
        {
            get
            {
                // VersionName can be null in the package info, so "Unknown" is returned in that
                // case.
                return applicationContext.PackageManager.GetPackageInfo( applicationContext.PackageName , 0 ).VersionName ?? "Unknown";
            }
        }

        public override string ApplicationArticleNumberGlobalVersion => "P1646035";

        public override string ApplicationArticleNumberChinaVersion => "P2057364";

        public override string ApplicationPlatform => "Android";

        public override string ApplicationUdiNumberGlobalVersion => "09321502053006";

        public override string ApplicationUdiNumberChinaVersion => "09321502069908";

        public override string DeviceIdentifier
        {
            get
            {
                // Returns ANDROID_ID. On Android 8 and later this value is scoped to the app
                // signing key and the user.
                return Android.Provider.Settings.Secure.GetString( applicationContext.ContentResolver , Android.Provider.Settings.Secure.AndroidId );
            }
        }

        public override DeviceCountry DeviceCountry
        {
            get
            {
                TelephonyManager telephonyManager = applicationContext.GetSystemService(Context.TelephonyService) as TelephonyManager;
                // The SIM country takes priority and is upper-cased, for example "de" gives "DE"
                // with LocationSimCard. With no telephony service or an empty SIM value, the first
                // configured locale's country is used instead and marked as a device fallback.
                return telephonyManager != null && !string.IsNullOrEmpty(telephonyManager.SimCountryIso) ? 
                    new DeviceCountry(telephonyManager.SimCountryIso.ToUpperInvariant(), LocationResolverType.LocationSimCard)  : 
                    new DeviceCountry(applicationContext.Resources.Configuration.Locales.Get(0).Country.ToUpperInvariant(), LocationResolverType.LocationFallbackDevice);
            }
        }

        public override DeviceLocale DeviceLocale
        {
            get
            { 
                // Uses Java Locale formatting of the first system locale, for example "en_US", and
                // always marks it as a device fallback.
                return new DeviceLocale(applicationContext.Resources.Configuration.Locales.Get(0).ToString(), LocationResolverType.LocationFallbackDevice);
            }
        }

        public override bool IsDeviceProtected
        {
            get
            {
                // IsKeyguardSecure is true when a PIN, pattern or password is set, or when the SIM
                // is locked.
                return ( ( KeyguardManager )applicationContext.GetSystemService(Context.KeyguardService) ).IsKeyguardSecure;
            }
        }

        public override bool IsDeviceJailbroken
        {
            get { return false; }
        }

#endregion

    }
}
