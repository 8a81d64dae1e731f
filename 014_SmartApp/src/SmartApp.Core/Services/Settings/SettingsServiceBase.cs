/*
 * Keeps the app's persistent settings as typed properties over a key/value persistence manager.
 * Each get or set reads or writes one fixed string key, and doubles and dates are stored as
 * invariant-culture text. Demo mode is itself a stored flag: the side-specific serial, fitting-id,
 * identifier and model members check it to return placeholders and drop writes. Tokens, push keys
 * and user-info values go through Xamarin.Essentials SecureStorage under one static async lock,
 * and fall back to the plain persistence manager whenever secure storage throws. Reset methods
 * clear per-side and account state, and the environment property stores the selected Environment
 * and raises an event when it changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Nito.AsyncEx;
using SmartApp.Core.Extensions;
using SmartApp.Core.Helpers;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Models.Profile;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Tracking;
using Xamarin.Essentials;
using Environment = SmartApp.Core.Constants.Environment;

namespace SmartApp.Core.Services.Settings
{
    /// <summary>
    /// Implements three settings interfaces over one persistence manager. Being abstract, it needs
    /// a platform subclass to supply the application and device details declared below.
    /// </summary>
    public abstract class SettingsServiceBase : IAccountSettingsService, ISettingsService, IEnvironmentConfigurationService
    {
        /// <summary>
        /// Static, so every instance shares this one lock. All secure-storage reads and writes in
        /// the process therefore run one at a time, and a read never interleaves with a write made
        /// through these methods.
        /// </summary>
        private static readonly AsyncLock secureTokensLockObject = new AsyncLock();
        /// <summary>
        /// Returned by both fitting-id getters while DemoMode is true, in place of the stored
        /// values.
        /// </summary>
        private const string DEMO_LAST_FITTED_ID = "8C6BDABF8998000";
        /// <summary>
        /// Backing store for every non-secure setting, and the place secure values are written to
        /// or read from when SecureStorage throws.
        /// </summary>
        private readonly Persistence.IPersistenceManager persistenceManager;
        /// <summary>
        /// Threshold for the per-permission rationale counter. Once a permission's stored count
        /// reaches this value, HasAlreadyAskedToGrantPermission reports true.
        /// </summary>
        private int max_permission_count = 1;
        
        /// <summary>
        /// The subclass passes in the persistence manager. Every stored property reads and writes
        /// through it on each access, and nothing is cached in this class.
        /// </summary>
        protected SettingsServiceBase(Persistence.IPersistenceManager persistenceManager)
        {
            this.persistenceManager = persistenceManager;
        }
        
        /// <summary>
        /// The serial, fitting-id, identifier and model members check this stored flag on every
        /// call. While it is true they return placeholders and ignore writes, so stored device data
        /// survives a demo session untouched.
        /// </summary>
        public bool DemoMode
        {
            get => persistenceManager.GetUserSettingAsBool("DemoMode");
            set => persistenceManager.SetUserSetting("DemoMode", value);
        }

        /// <summary>
        /// Only persisted here; no member in this class branches on it.
        /// </summary>
        public bool DemoModeIsBilateral
        {
            get => persistenceManager.GetUserSettingAsBool("DemoModeIsBilateral");
            set => persistenceManager.SetUserSetting("DemoModeIsBilateral", value);
        }
        
        /// <summary>
        /// Supplied by the platform subclass. SetDefaultValuesIfNeeded joins ApplicationVersion and
        /// ApplicationBuildNumber into RepositoryVersion on first start.
        /// </summary>
        public abstract string ApplicationVersion { get; }
        public abstract string ApplicationBuildNumber { get; }
        public abstract DateTime? ApplicationBuildDate { get; }
        public abstract string ApplicationArticleNumberGlobalVersion { get; }
        public abstract string ApplicationArticleNumberChinaVersion { get; }
        public abstract string ApplicationPlatform { get; }
        public abstract string ApplicationUdiNumberGlobalVersion { get; }
        public abstract string ApplicationUdiNumberChinaVersion { get; }
        public abstract bool IsDeviceJailbroken { get; }
        public abstract bool IsDeviceProtected { get; }
        public abstract string DeviceIdentifier { get; }
        public abstract DeviceCountry DeviceCountry { get; }
        public abstract DeviceLocale DeviceLocale { get; }

        public bool UserHasSelectedSendAnalytics
        {
            get => persistenceManager.GetUserSettingAsBool("UserHasSelectedSendAnalytics");
            set => persistenceManager.SetUserSetting("UserHasSelectedSendAnalytics", value);
        }

        public bool UserReviewedCustomerService
        {
            // The stored key differs from the property name, and existing installs read this key,
            // so it must stay exactly as written.
            get => persistenceManager.GetUserSettingAsBool("UserReviewedCustomerServiceForApplicationVersion");
            set => persistenceManager.SetUserSetting("UserReviewedCustomerServiceForApplicationVersion", value);
        }

        public bool UserReviewedHomeView
        {
            // The stored key differs from the property name; renaming it would make existing
            // values unreadable, so both strings must stay as they are.
            get => persistenceManager.GetUserSettingAsBool("UserReviewedCallanoFamilyForApplicationVersion");
            set => persistenceManager.SetUserSetting("UserReviewedCallanoFamilyForApplicationVersion", value);
        }

        public bool UserAcknowledgedOtcWarningText
        {
            get => persistenceManager.GetUserSettingAsBool("UserAcknowledgedOtcWarningText");
            set => persistenceManager.SetUserSetting("UserAcknowledgedOtcWarningText", value);
        }

        /// <summary>
        /// Stored as invariant-culture text, so the decimal separator does not depend on the device
        /// locale. For example, 12.5 is written as "12.5" and parses back to 12.5 even under a
        /// culture that uses a comma. A missing or unparseable entry reads as 0.0.
        /// </summary>
        public double LastSeenLeftAtLongitude
        {
            get
            {
                var stringValue = persistenceManager.GetUserSettingAsString("LastSeenLeftAtLongitude");
                // NumberStyles.Any also accepts signs, exponents and group separators. For
                // example, "-1.5E2" reads as -150, and a failed parse falls through to 0.0 instead
                // of throwing.
                return double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0.0;
            }
            set => persistenceManager.SetUserSetting("LastSeenLeftAtLongitude", value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same invariant-culture round trip as LastSeenLeftAtLongitude; an unparseable value reads
        /// as 0.0.
        /// </summary>
        public double LastSeenLeftAtLatitude
        {
            get
            {
                var stringValue = persistenceManager.GetUserSettingAsString("LastSeenLeftAtLatitude");
                return double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0.0;
            }
            set => persistenceManager.SetUserSetting("LastSeenLeftAtLatitude", value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same text round trip as the coordinates. ClearAllInformation and ClearSpInformation
        /// reset it to 0.0 for the left side.
        /// </summary>
        public double LastSeenLeftAccuracy
        {
            get
            {
                var stringValue = persistenceManager.GetUserSettingAsString("LastSeenLeftAccuracy");
                return double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0.0;
            }
            set => persistenceManager.SetUserSetting("LastSeenLeftAccuracy", value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Right-side counterpart of the left coordinates, with the same parse fallback of 0.0.
        /// </summary>
        public double LastSeenRightAtLongitude
        {
            get
            {
                var stringValue = persistenceManager.GetUserSettingAsString("LastSeenRightAtLongitude");
                return double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0.0;
            }
            set => persistenceManager.SetUserSetting("LastSeenRightAtLongitude", value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same invariant-culture storage as the other last-seen values.
        /// </summary>
        public double LastSeenRightAtLatitude
        {
            get
            {
                var stringValue = persistenceManager.GetUserSettingAsString("LastSeenRightAtLatitude");
                return double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0.0;
            }
            set => persistenceManager.SetUserSetting("LastSeenRightAtLatitude", value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reset together with the right-side coordinates whenever a clear method runs for
        /// Side.Right.
        /// </summary>
        public double LastSeenRightAccuracy
        {
            get
            {
                var stringValue = persistenceManager.GetUserSettingAsString("LastSeenRightAccuracy");
                return double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0.0;
            }
            set => persistenceManager.SetUserSetting("LastSeenRightAccuracy", value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// In demo mode the getter returns the fixed text "N/A" instead of the stored serial. The
        /// setter then discards the value, which leaves the stored serial intact for when demo mode
        /// is switched off.
        /// </summary>
        public string SerialLeftSide 
        { 
            get => DemoMode ? "N/A" : persistenceManager.GetUserSettingAsString("SerialLeftSide");
            set
            {
                if (!DemoMode)
                {
                    persistenceManager.SetUserSetting("SerialLeftSide", value);
                }
            }
        }

        /// <summary>
        /// In demo mode reads return DEMO_LAST_FITTED_ID and writes are dropped, so the real stored
        /// id survives a demo session.
        /// </summary>
        public string FittingIdLeftSide
        {
            get => DemoMode ? DEMO_LAST_FITTED_ID : persistenceManager.GetUserSettingAsString("FittingIdLeftSide");
            set
            {
                if (!DemoMode)
                {
                    persistenceManager.SetUserSetting("FittingIdLeftSide", value);
                }
            }
        }

        /// <summary>
        /// Right-side twin of SerialLeftSide, with the same "N/A" read and dropped write in demo
        /// mode.
        /// </summary>
        public string SerialRightSide 
        { 
            get => DemoMode ? "N/A" : persistenceManager.GetUserSettingAsString("SerialRightSide");
            set
            {
                if (!DemoMode)
                {
                    persistenceManager.SetUserSetting("SerialRightSide", value);
                }
            }
        }

        /// <summary>
        /// Right-side twin of FittingIdLeftSide; GetFittingId and SetFittingId route through it, so
        /// they inherit the demo behaviour.
        /// </summary>
        public string FittingIdRightSide
        {
            get => DemoMode ? DEMO_LAST_FITTED_ID : persistenceManager.GetUserSettingAsString("FittingIdRightSide");
            set
            {
                if (!DemoMode)
                {
                    persistenceManager.SetUserSetting("FittingIdRightSide", value);
                }
            }
        }

        /// <summary>
        /// Tracks the number of times the app has been started.
        /// </summary>
        public int ApplicationStartCount
        {
            // SetDefaultValuesIfNeeded treats a value of zero or less as a first start.
            get => persistenceManager.GetUserSettingAsInt("ApplicationStartCount");
            set => persistenceManager.SetUserSetting("ApplicationStartCount", value);
        }
        
        /// <summary>
        /// Seeded on first start as ApplicationVersion + "." + ApplicationBuildNumber; for example,
        /// "2.1" and "345" give "2.1.345".
        /// </summary>
        public string RepositoryVersion
        {
            get => persistenceManager.GetUserSettingAsString("RepositoryVersion");
            set => persistenceManager.SetUserSetting("RepositoryVersion", value);
        }
        
        public bool NotificationsAreEnabled
        {
            get => persistenceManager.GetUserSettingAsBool("NotificationsAreEnabled");
            set => persistenceManager.SetUserSetting("NotificationsAreEnabled", value);
        }

        public bool NotificationAreScheduled
        {
            // The key is plural while the property name is singular. Keep the key as written so
            // existing stored values are still found.
            get => persistenceManager.GetUserSettingAsBool("NotificationsAreScheduled");
            set => persistenceManager.SetUserSetting("NotificationsAreScheduled", value);
        }

        public bool UserReviewedWelcomeScreen
        {
            get => persistenceManager.GetUserSettingAsBool("UserReviewedWelcomeScreen");
            set => persistenceManager.SetUserSetting("UserReviewedWelcomeScreen", value);
        }

        public bool UserReviewedPrivacyScreen
        {
            get => persistenceManager.GetUserSettingAsBool("UserReviewedPrivacyScreen");
            set => persistenceManager.SetUserSetting("UserReviewedPrivacyScreen", value);
        }

        public bool UserViewedSecurityWarning
        {
            get => persistenceManager.GetUserSettingAsBool("UserViewedSecurityWarning");
            set => persistenceManager.SetUserSetting("UserViewedSecurityWarning", value);
        }

        public bool UserReviewedBackgroundLocation
        {
            get => persistenceManager.GetUserSettingAsBool("UserReviewedBackgroundLocation");
            set => persistenceManager.SetUserSetting("UserReviewedBackgroundLocation", value);
        }

        /// <summary>
        /// Plain setting, kept apart from the pending and registered push-token entries, which go
        /// through secure storage.
        /// </summary>
        public string PushDeviceToken
        {
            get => persistenceManager.GetUserSettingAsString("PushDeviceToken");
            set => persistenceManager.SetUserSetting("PushDeviceToken", value);
        }

        public string ConnectionMode
        {
            get => persistenceManager.GetUserSettingAsString("ConnectionMode");
            set => persistenceManager.SetUserSetting("ConnectionMode", value);
        }

        /// <summary>
        /// Dates round-trip through invariant-culture text, so the stored string must parse as a
        /// date; DateTime.Parse throws on a null or malformed value. SetDefaultValuesIfNeeded and
        /// ClearAllInformation write DateTime.MinValue, which always leaves a parseable entry.
        /// </summary>
        public DateTime LastKnownSendDateToCallanoAnalyticsLeftSide
        {
            get => DateTime.Parse(persistenceManager.GetUserSettingAsString("LastKnownSendDateToCallanoAnalyticsLeftSide"), DateTimeFormatInfo.InvariantInfo);
            // ToString with the invariant format info uses the general pattern, which keeps whole
            // seconds only and drops the DateTimeKind. A value read back can therefore differ from
            // the one written by its fraction of a second.
            set => persistenceManager.SetUserSetting("LastKnownSendDateToCallanoAnalyticsLeftSide", value.ToString(DateTimeFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Same invariant date round trip, and the same parse requirement, as the left-side send
        /// date.
        /// </summary>
        public DateTime LastKnownSendDateToCallanoAnalyticsRightSide
        {
            get => DateTime.Parse(persistenceManager.GetUserSettingAsString("LastKnownSendDateToCallanoAnalyticsRightSide"), DateTimeFormatInfo.InvariantInfo);
            set => persistenceManager.SetUserSetting("LastKnownSendDateToCallanoAnalyticsRightSide", value.ToString(DateTimeFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Reset by SetDefaultValuesIfNeeded and ClearAllInformation but left alone by
        /// ClearSpInformation.
        /// </summary>
        public DateTime LastKnownSaveDateOfDataLogRightSide
        {
            get => DateTime.Parse(persistenceManager.GetUserSettingAsString("LastKnownSaveDateOfDataLogRightSide"), DateTimeFormatInfo.InvariantInfo);
            set => persistenceManager.SetUserSetting("LastKnownSaveDateOfDataLogRightSide", value.ToString(DateTimeFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Left-side data-log date; like its right twin, it survives ClearSpInformation.
        /// </summary>
        public DateTime LastKnownSaveDateOfDataLogLeftSide
        {
            get => DateTime.Parse(persistenceManager.GetUserSettingAsString("LastKnownSaveDateOfDataLogLeftSide"), DateTimeFormatInfo.InvariantInfo);
            set => persistenceManager.SetUserSetting("LastKnownSaveDateOfDataLogLeftSide", value.ToString(DateTimeFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Not tied to a side, yet both clear methods reset it whatever side they are given.
        /// </summary>
        public DateTime LastKnownSendDateToCallanoAnalyticsPrivacy
        {
            get => DateTime.Parse(persistenceManager.GetUserSettingAsString("LastKnownSendDateToCallanoAnalyticsPrivacy"), DateTimeFormatInfo.InvariantInfo);
            set => persistenceManager.SetUserSetting("LastKnownSendDateToCallanoAnalyticsPrivacy", value.ToString(DateTimeFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Same text format as the other dates; reset on first start and by ClearAllInformation.
        /// </summary>
        public DateTime LastKnownSendDateOfAppRegistration
        {
            get => DateTime.Parse(persistenceManager.GetUserSettingAsString("LastKnownSendDateOfAppRegistration"), DateTimeFormatInfo.InvariantInfo);
            set => persistenceManager.SetUserSetting("LastKnownSendDateOfAppRegistration", value.ToString(DateTimeFormatInfo.InvariantInfo));
        }

        public bool UserConfirmedAccountType
        {
            get => persistenceManager.GetUserSettingAsBool("UserConfirmedAccountType");
            set => persistenceManager.SetUserSetting("UserConfirmedAccountType", value);
        }

        public bool UserIsTemporaryAccountType
        {
            get => persistenceManager.GetUserSettingAsBool("UserIsTemporaryAccountType");
            set => persistenceManager.SetUserSetting("UserIsTemporaryAccountType", value);
        }

        /// <summary>
        /// ClearRegistrationData sets this to false when registration data for the right side is
        /// cleared.
        /// </summary>
        public bool DeviceRegistrationIsAvailableRightSide
        {
            get => persistenceManager.GetUserSettingAsBool("DeviceRegistrationIsAvailableRightSide");
            set => persistenceManager.SetUserSetting("DeviceRegistrationIsAvailableRightSide", value);
        }

        public bool DeviceRegistrationIsAvailableLeftSide
        {
            get => persistenceManager.GetUserSettingAsBool("DeviceRegistrationIsAvailableLeftSide");
            set => persistenceManager.SetUserSetting("DeviceRegistrationIsAvailableLeftSide", value);
        }

        public bool UserHasRequestedAccountDeletion
        {
            get => persistenceManager.GetUserSettingAsBool("UserHasRequestedAccountDeletion");
            set => persistenceManager.SetUserSetting("UserHasRequestedAccountDeletion", value);
        }

        public bool RlaEnabledForAccount
        {
            // The stored key name differs from the property name, so the key must stay as written
            // for existing values to load.
            get => persistenceManager.GetUserSettingAsBool("UserHasRlaEnabled");
            set => persistenceManager.SetUserSetting("UserHasRlaEnabled", value);
        }

        public bool IsAccountConfirmationForRlaNeeded
        {
            get => persistenceManager.GetUserSettingAsBool("IsAccountConfirmationForRlaNeeded");
            set => persistenceManager.SetUserSetting("IsAccountConfirmationForRlaNeeded", value);
        }

        /// <summary>
        /// Writes the serial submitted for registration under a per-side key. Side.None or any
        /// other side throws ArgumentException, so ClearRegistrationData, and through it
        /// ClearAllInformation, throws for such a side as well.
        /// </summary>
        public void SetSubmittedRegistrationSerialnumber(Side side, string serialNumber)
        {
            switch (side)
            {
                case Side.Right:
                    persistenceManager.SetUserSetting("RegistrationSubmittedSerialNumberForRightSide", serialNumber);
                    break;
                case Side.Left:
                    persistenceManager.SetUserSetting("RegistrationSubmittedSerialNumberForLeftSide", serialNumber);
                    break;
                default:
                    throw new ArgumentException($"{side} is not supported.");
            }
        }

        /// <summary>
        /// Reads the same per-side keys the setter writes. Unsupported sides throw rather than
        /// returning an empty string.
        /// </summary>
        public string GetSubmittedRegistrationSerialNumber(Side side)
        {
            switch (side)
            {
                case Side.Right:
                    return persistenceManager.GetUserSettingAsString("RegistrationSubmittedSerialNumberForRightSide");
                case Side.Left:
                    return persistenceManager.GetUserSettingAsString("RegistrationSubmittedSerialNumberForLeftSide");
                default:
                    throw new ArgumentException($"{side} is not supported.");
            }
        }
        
        /// <summary>
        /// Runs under the shared lock and tries SecureStorage first. Any exception there, caught
        /// without filtering, makes it read the plain persistence-manager entry under the same key
        /// instead.
        /// </summary>
        public async Task<string> GetSecureUserSetting(UserInfoType userInfoType)
        {
            using (await secureTokensLockObject.LockAsync())
            {
                // The storage key is the enum's description text, so two UserInfoType values with
                // the same description would share one stored entry.
                var setting = userInfoType.ToDescription();
                try
                {
                    // SecureStorage returns null for a missing key rather than throwing, so the
                    // fallback below runs only on a storage failure, not when the key is absent.
                    return await SecureStorage.GetAsync(setting);
                }
                catch
                {
                    return persistenceManager.GetUserSettingAsString(setting);
                }
            }
        }

        /// <summary>
        /// Write counterpart of GetSecureUserSetting. On a SecureStorage failure the value lands in
        /// the plain store under the same key, where the getter's fallback finds it if secure
        /// storage keeps failing.
        /// </summary>
        public async Task SetSecureUserSetting(UserInfoType userInfoType, string value)
        {
            using (await secureTokensLockObject.LockAsync())
            {
                var setting = userInfoType.ToDescription();
                try
                {
                    // Awaited inside the lock, so a concurrent read of the same key waits until
                    // this write has finished or fallen back.
                    await SecureStorage.SetAsync(setting, value);
                }
                catch
                {
                    persistenceManager.SetUserSetting(setting, value);
                }
            }
        }

        /// <summary>
        /// Order matters here. The connection service resets first, subscribers then receive the
        /// unpair message, and only after that is the connection service taken out of demo mode, if
        /// DemoMode reads true at that point.
        /// </summary>
        private async Task ResetAllAppSettingsAndData(IConnectionService connectionService, IMvxMessenger messenger)
        {
            await connectionService.ResetAllAppSettingsAndData();
            // Published with this service as the sender, after the awaited reset has completed.
            messenger.Publish(new UnpairDeviceMessage(this));
            if (DemoMode)
            {
                connectionService.SetDemoMode(false);
            }
        }

        /// <summary>
        /// Sets the values for the SP Identifiers, serial numbers and last seen information
        /// </summary>
        protected void SetDefaultValuesIfNeeded()
        {
            // Seeds defaults only when the start count is zero or less. Nothing here increments
            // ApplicationStartCount, so the seeding repeats on every call until something else
            // raises the count.
            if (this.ApplicationStartCount <= 0)
            {
                // DemoMode is switched on first. The four serial and fitting-id assignments just
                // below therefore pass through setters that drop writes in demo mode, and those
                // stored values stay as they were.
                DemoMode = true;
                this.SerialLeftSide = string.Empty;
                this.FittingIdLeftSide = string.Empty;
                this.SerialRightSide = string.Empty;
                this.FittingIdRightSide = string.Empty;
                this.LastSeenLeftAtLatitude = 0.0;
                this.LastSeenLeftAtLongitude = 0.0;
                this.LastSeenLeftAccuracy = 0.0;
                this.LastSeenRightAtLatitude = 0.0;
                this.LastSeenRightAtLongitude = 0.0;
                this.LastSeenRightAccuracy = 0.0;
                // For example, version "2.1" and build "345" store "2.1.345".
                this.RepositoryVersion = this.ApplicationVersion + "." + this.ApplicationBuildNumber;
                this.NotificationsAreEnabled = true;
                this.NotificationAreScheduled = false;
                // Stored as the enum's int value; GetContentSetting casts it back to
                // ContentSetting.
                this.CurrentContentSetting = (int)ContentSetting.Default;
                // DateTime.MinValue is written so that each date getter finds a parseable entry
                // from the first start onward.
                this.LastKnownSendDateToCallanoAnalyticsPrivacy = DateTime.MinValue;
                this.LastKnownSendDateToCallanoAnalyticsLeftSide = DateTime.MinValue;
                this.LastKnownSendDateToCallanoAnalyticsRightSide = DateTime.MinValue;
                this.LastKnownSaveDateOfDataLogLeftSide = DateTime.MinValue;
                this.LastKnownSaveDateOfDataLogRightSide = DateTime.MinValue;
                this.LastKnownSendDateOfAppRegistration = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Stores in the users settings the specified content setting (for instance: Joe, Averell or Thor)
        /// Used to be able to display the information page with the correct content description.
        /// </summary>
        protected int CurrentContentSetting
        {
            // Persisted as an int under a key whose name differs from the property.
            // SetContentSetting writes it and GetContentSetting reads it back as ContentSetting.
            get => persistenceManager.GetUserSettingAsInt("CurrentDeviceContentType");
            set => persistenceManager.SetUserSetting("CurrentDeviceContentType", value);
        }

        /// <summary>
        /// Provides the activation token used when mapping the first request
        /// from a Sound Processor device to a distant Cloud service.
        /// </summary>
        public string ActivationCode { get; set; }

        public bool ShouldIndicateSoundProcessorIsInFittingMode
        {
            get => persistenceManager.GetUserSettingAsBool("SoundProcessorIsInFittingMode");
            set => persistenceManager.SetUserSetting("SoundProcessorIsInFittingMode", value);
        }

        public string PreferredRunTimeLogLevel
        {
            get => persistenceManager.GetUserSettingAsString("PreferredRunTimeLogLevel");
            set => persistenceManager.SetUserSetting("PreferredRunTimeLogLevel", value);
        }

        /// <summary>
        /// This is a workaround for scenarios where we force a logout from the backend
        /// such as invalid refresh or access tokens.
        ///
        /// As we keep track of which SP was last connected on RTE SP core,
        /// we can use this information to keep track of what RTE SP Core was
        /// connected and then setting the initial sidebar menu configuration
        /// when user for whatever reason needs to re-login.
        /// </summary>
        public SoundProcessorFamily LastConnectedSoundProcessorFamily
        {
            // Read through the persistence manager's enum helper with no explicit fallback, unlike
            // InitialSoundProcessorModelSetup below.
            get => persistenceManager.GetUserSettingAsEnum<SoundProcessorFamily>("LastConnectedSoundProcessorFamily");
            set => persistenceManager.SetUserSetting("LastConnectedSoundProcessorFamily", value);
        }

        /// <summary>
        /// Passes SoundProcessorModel.Unknown as the fallback value for the enum read.
        /// </summary>
        public SoundProcessorModel InitialSoundProcessorModelSetup
        {
            get => persistenceManager.GetUserSettingAsEnum<SoundProcessorModel>("InitialSoundProcessorModelSetup", SoundProcessorModel.Unknown);
            set => persistenceManager.SetUserSetting("InitialSoundProcessorModelSetup", value);
        }
        
        /// <summary>
        /// Fixed value, not stored, so no setting change affects it.
        /// </summary>
        public bool DirectNavigateToRlaFlowEnabled => false;
        /// <summary>
        /// Uses the same lock-then-fallback pattern as GetSecureUserSetting, but with the key
        /// chosen from the token type.
        /// </summary>
        public async Task<string> GetSecureToken(TokenType tokenType)
        {
            using (await secureTokensLockObject.LockAsync())
            {
                // Any TokenType other than AccessToken maps to the RefreshToken key.
                var tokenName = tokenType == TokenType.AccessToken ? "AccessToken" : "RefreshToken";
                try
                {
                    return await SecureStorage.GetAsync(tokenName);
                }
                catch
                {
                    return persistenceManager.GetUserSettingAsString(tokenName);
                }
            }
        }

        /// <summary>
        /// Uses the same key mapping as GetSecureToken, so a value written for a token type is read
        /// back by that same type.
        /// </summary>
        public async Task SetSecureToken(TokenType tokenType, string value)
        {
            using (await secureTokensLockObject.LockAsync())
            {
                var tokenName = tokenType == TokenType.AccessToken ? "AccessToken" : "RefreshToken";
                try
                {
                    await SecureStorage.SetAsync(tokenName, value);
                }
                catch
                {
                    persistenceManager.SetUserSetting(tokenName, value);
                }
            }
        }

        /// <summary>
        /// Gets the pending push token.
        ///
        /// This token has not yet been uploaded to the CIM backend, but has been provided to us by Apple / Google.
        ///
        /// Stored as a secure setting.
        /// </summary>
        /// <returns>A string containing the pending push token; null otherwise.</returns>
        public async Task<string> GetPendingSecurePushToken()
        {
            // Pending and registered push tokens live under separate keys, so both can be held at
            // the same time.
            using (await secureTokensLockObject.LockAsync())
            {
                try
                {
                    return await SecureStorage.GetAsync("PushToken");
                }
                catch
                {
                    return persistenceManager.GetUserSettingAsString("PushToken");
                }
            }
        }

        /// <summary>
        /// Sets the push token into the temporary cache. This will be persisted until the push token
        /// saved with the backend. Stored on disk as a secure setting.
        /// </summary>
        /// <param name="value">The push token to be stored.</param>
        public async Task SetPendingSecurePushToken(string value)
        {
            // Same lock and fallback as the getter, writing under the same pending-token key.
            using (await secureTokensLockObject.LockAsync())
            {
                try
                {
                    await SecureStorage.SetAsync("PushToken", value);
                }
                catch
                {
                    persistenceManager.SetUserSetting("PushToken", value);
                }
            }
        }

        /// <summary>
        /// Gets the push token which has been uploaded to the CIM backend.
        ///
        /// Stored as a secure setting.
        /// </summary>
        /// <returns>A string containing the registered push token; null otherwise.</returns>
        public async Task<string> GetRegisteredSecurePushToken()
        {
            // Takes the shared lock, so it cannot interleave with a write of the pending token or
            // any other secure entry.
            using (await secureTokensLockObject.LockAsync())
            {
                try
                {
                    // This key string must match the one in SetRegisteredSecurePushToken exactly;
                    // renaming it would orphan values already stored.
                    return await SecureStorage.GetAsync("RegisterdPushToken");
                }
                catch
                {
                    return persistenceManager.GetUserSettingAsString("RegisterdPushToken");
                }
            }
        }

        /// <summary>
        /// Sets the push token which has been uploaded to the backend.
        /// Stored on disk as a secure setting.
        /// </summary>
        /// <param name="value">The push token to be stored.</param>
        public async Task SetRegisteredSecurePushToken(string value)
        {
            using (await secureTokensLockObject.LockAsync())
            {
                try
                {
                    await SecureStorage.SetAsync("RegisterdPushToken", value);
                }
                catch
                {
                    persistenceManager.SetUserSetting("RegisterdPushToken", value);
                }
            }
        }

        /// <summary>
        /// Gets the push symmetric key which is used to encrypt
        /// the push token.
        ///
        /// Stored as a secure setting.
        /// </summary>
        /// <returns>A string containing the push symmetric key; null otherwise.</returns>
        public async Task<string> GetSecurePushSymmetricKey()
        {
            // Same lock-then-fallback read as the token getters, under its own key.
            using (await secureTokensLockObject.LockAsync())
            {
                try
                {
                    return await SecureStorage.GetAsync("PushSymmetricKey");
                }
                catch
                {
                    return persistenceManager.GetUserSettingAsString("PushSymmetricKey");
                }
            }
        }

        /// <summary>
        /// Sets the push symmetric key. Stored on disk as a secure setting.
        /// </summary>
        /// <param name="value">The push symmetric key to be stored.</param>
        public async Task SetSecurePushSymmetricKey(string value)
        {
            using (await secureTokensLockObject.LockAsync())
            {
                try
                {
                    await SecureStorage.SetAsync("PushSymmetricKey", value);
                }
                catch
                {
                    persistenceManager.SetUserSetting("PushSymmetricKey", value);
                }
            }
        }

        /// <summary>
        /// Gets the cached account callano id which is stored using a secure setting.
        /// </summary>
        public async Task<string> GetSecureCachedAccountCallanoId()
        {
            // Reads the same entry that GetSecureUserSetting reads for this UserInfoType value,
            // because both derive the key from the enum description.
            using (await secureTokensLockObject.LockAsync())
            {
                try
                {
                    return await SecureStorage.GetAsync(UserInfoType.CimUserCallanoId.ToDescription());
                }
                catch
                {
                    return persistenceManager.GetUserSettingAsString(UserInfoType.CimUserCallanoId.ToDescription());
                }
            }
        }

        /// <summary>
        /// Private; ClearAllInformation calls it as its last step.
        /// </summary>
        private void ForgetAllSecureKeys()
        {
            // Clears SecureStorage first. The plain-store copies below are blanked next, because
            // values written during a SecureStorage failure live only there.
            SecureStorage.RemoveAll();

            // Blanked with empty strings rather than removed, so later plain reads return ""
            // instead of a missing value.
            persistenceManager.SetUserSetting("AccessToken", string.Empty);
            persistenceManager.SetUserSetting("RefreshToken", string.Empty);
            persistenceManager.SetUserSetting("PushToken", string.Empty);
            persistenceManager.SetUserSetting("PushSymmetricKey", string.Empty);

            // Profile details
            persistenceManager.SetUserSetting(UserInfoType.CimUserGivenName.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.CimUserFamilyName.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.CimUserEmail.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.CimUserCallanoId.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.RegistrationRightDeviceClinicId.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.RegistrationLeftDeviceClinicId.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.RegistrationRightDeviceCountry.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.RegistrationLeftDeviceCountry.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.RecipientGivenName.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.RecipientFamilyName.ToDescription(), string.Empty);
            persistenceManager.SetUserSetting(UserInfoType.RecipientCallanoId.ToDescription(), string.Empty);
        }

        /// <summary>
        /// The key name reads as the opposite of the property name. The stored bool is used as is,
        /// so keep both names exactly as written.
        /// </summary>
        public bool DoNotShowReadPhoneStatePermissionRationaleAgain
        {
            get => persistenceManager.GetUserSettingAsBool("ShouldShowReadPhoneStatePermissionRationale");
            set => persistenceManager.SetUserSetting("ShouldShowReadPhoneStatePermissionRationale", value);
        }

        public bool DoNotShowNotificationPermissionRationaleAgain
        {
            get => persistenceManager.GetUserSettingAsBool("DoNotShowNotificationPermissionRationaleAgain");
            set => persistenceManager.SetUserSetting("DoNotShowNotificationPermissionRationaleAgain", value);
        }

        public bool DoNotShowScheduleExactAlarmsPermissionRationaleAgain
        {
            get => persistenceManager.GetUserSettingAsBool("DoNotShowScheduleExactAlarmsPermissionRationaleAgain");
            set => persistenceManager.SetUserSetting("DoNotShowScheduleExactAlarmsPermissionRationaleAgain", value);
        }

        /// <summary>
        /// Fixed value, not stored.
        /// </summary>
        public bool IsReleaseVersionToChina => true;

        /// <summary>
        /// An empty or missing profile string returns null. If deserialization throws,
        /// SetUserProfile(null) overwrites the stored profile and null is returned.
        /// </summary>
        public User GetUserProfile()
        {
            try
            {
                var profileString = persistenceManager.GetUserSettingAsString("Profile");
                return string.IsNullOrEmpty(profileString) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<User>(profileString);
            }
            catch
            {
                // Json.NET serializes null as the text "null". Later reads deserialize that text
                // to null without throwing, so the catch does not run again.
                SetUserProfile(null);
                return null;
            }
        }

        public void SetUserProfile(User user)
        {
            // The whole User is stored as one JSON string; passing null stores the text "null".
            persistenceManager.SetUserSetting("Profile", Newtonsoft.Json.JsonConvert.SerializeObject(user));
        }

        /// <summary>
        /// Casts the stored int back to the enum; a value with no named member still casts without
        /// error.
        /// </summary>
        public ContentSetting GetContentSetting()
        {
            return (ContentSetting)CurrentContentSetting;
        }

        /// <summary>
        /// Maps the three recognised model strings to Averell, Thor and Joe by an exact,
        /// case-sensitive match of the whole string. Any other string, including null, stores
        /// Default.
        /// </summary>
        public void SetContentSetting(string fromModel)
        {
            var contentSetting = ContentSetting.Default;
            switch (fromModel)
            {
                case "Baha 5 Power":
                    contentSetting =  ContentSetting.Averell;
                    break;
                case "Baha 5 SuperPower":
                    contentSetting = ContentSetting.Thor;
                    break;
                case "Baha 5":
                    contentSetting = ContentSetting.Joe;
                    break;
             }

            // Always writes, so an unrecognised model replaces an earlier specific setting with
            // Default.
            CurrentContentSetting = (int)contentSetting;
        }

        /// <summary>
        /// Demo mode and Side.None both give an empty string; only Left and Right reach the stored
        /// keys.
        /// </summary>
        public string GetSoundProcessorIdentifier(Side side)
        {
            if (DemoMode)
            {
                return string.Empty;
            }
            return side == Side.Right ? 
                persistenceManager.GetUserSettingAsString("RightSoundProcessorIdentifier") : 
                side == Side.Left ? persistenceManager.GetUserSettingAsString("LeftSoundProcessorIdentifier") : 
                    string.Empty;
        }

        public void SetSoundProcessorIdentifier(Side side, string identifier)
        {
            // Writes are skipped in demo mode and for Side.None. Any remaining side that is not
            // Right goes to the left key.
            if (!DemoMode && side != Side.None)
            {
                var key = side == Side.Right ? 
                    "RightSoundProcessorIdentifier" : 
                    "LeftSoundProcessorIdentifier";

                persistenceManager.SetUserSetting(key, identifier);
            }
        }

        /// <summary>
        /// Reads through the fitting-id properties, so in demo mode this returns
        /// DEMO_LAST_FITTED_ID. Side.None returns an empty string.
        /// </summary>
        public string GetFittingId(Side side)
        {
            return side == Side.Right ? FittingIdRightSide : side == Side.Left ? FittingIdLeftSide : string.Empty;
        }

        /// <summary>
        /// Sides other than Left and Right are ignored silently, unlike
        /// SetSubmittedRegistrationSerialnumber, which throws.
        /// </summary>
        public void SetFittingId(Side side, string fittingId)
        {
            switch (side)
            {
                case Side.Right:
                    FittingIdRightSide = fittingId;
                    break;
                case Side.Left:
                    FittingIdLeftSide = fittingId;
                    break;
            }
        }

        /// <summary>
        /// Reads through the serial properties, so demo mode gives "N/A" for either side.
        /// </summary>
        public string GetSerialNumber(Side side)
        {
            return side == Side.Right ? SerialRightSide : side == Side.Left ? SerialLeftSide : string.Empty;
        }

        /// <summary>
        /// As with SetFittingId, demo mode and unsupported sides leave the stored value unchanged.
        /// </summary>
        public void SetSerialNumber(Side side, string serialNumber)
        {
            switch (side)
            {
                case Side.Right:
                    SerialRightSide = serialNumber;
                    break;
                case Side.Left:
                    SerialLeftSide = serialNumber;
                    break;
            }
        }

        /// <summary>
        /// The early return is needed because in demo mode the serial getters return "N/A". That
        /// text is not empty and would otherwise count as a stored serial.
        /// </summary>
        public bool HasAnySoundProcessorSerialNumberStored()
        {
            if (DemoMode)
            {
                return false;
            }

            return !string.IsNullOrEmpty(SerialLeftSide) || !string.IsNullOrEmpty(SerialRightSide);
        }

        /// <summary>
        /// Dropped in demo mode. Side.None and other sides fall through the switch without writing.
        /// </summary>
        public void SetSoundProcessorModel(Side side, string model)
        {
            if (DemoMode)
            {
                return;
            }
            switch (side)
            {
                case Side.Right:
                    persistenceManager.SetUserSetting("ModelRightSide", model);
                    break;
                case Side.Left:
                    persistenceManager.SetUserSetting("ModelLeftSide", model);
                    break;
            }
        }

        /// <summary>
        /// Demo mode returns "NA" for either side; outside demo mode, Side.None returns an empty
        /// string.
        /// </summary>
        public string GetSoundProcessorModel(Side side)
        {
            if (DemoMode)
            {
                return "NA";
            }
            return side == Side.Right ?
                persistenceManager.GetUserSettingAsString("ModelRightSide") :
                side == Side.Left ? persistenceManager.GetUserSettingAsString("ModelLeftSide") :
                    string.Empty;
        }

        /// <summary>
        /// Full reset for one side plus account-wide state. It clears the given side's location,
        /// the dates for both sides, onboarding and account flags, that side's serial, fitting id
        /// and identifier, the recipient country and registration data, and finally the secure
        /// keys.
        /// </summary>
        public void ClearAllInformation(Side side)
        {
            switch (side)
            {
                case Side.Right:
                    this.LastSeenRightAtLatitude = 0.0;
                    this.LastSeenRightAtLongitude = 0.0;
                    this.LastSeenRightAccuracy = 0.0;
                    break;
                case Side.Left:
                    this.LastSeenLeftAtLatitude = 0.0;
                    this.LastSeenLeftAtLongitude = 0.0;
                    this.LastSeenLeftAccuracy = 0.0;
                    break;
            }

            // These date resets cover both sides whatever side was passed.
            this.LastKnownSendDateToCallanoAnalyticsPrivacy = DateTime.MinValue;
            this.LastKnownSendDateToCallanoAnalyticsLeftSide = DateTime.MinValue;
            this.LastKnownSendDateToCallanoAnalyticsRightSide = DateTime.MinValue;
            this.LastKnownSaveDateOfDataLogLeftSide = DateTime.MinValue;
            this.LastKnownSaveDateOfDataLogRightSide = DateTime.MinValue;
            this.LastKnownSendDateOfAppRegistration = DateTime.MinValue;
            this.UserConfirmedAccountType = false;
            this.UserIsTemporaryAccountType = false;
            this.UserReviewedPrivacyScreen = false;
            this.UserReviewedWelcomeScreen = false;
            this.UserViewedSecurityWarning = false;
            this.UserReviewedBackgroundLocation = false;
            this.UserHasRequestedAccountDeletion = false;
            this.RlaEnabledForAccount = false;
            this.IsAccountConfirmationForRlaNeeded = false;
            this.ShouldIndicateSoundProcessorIsInFittingMode = false;
            // These go through the demo-aware setters. In demo mode the side's serial, fitting id
            // and identifier therefore keep their stored values.
            this.SetSerialNumber(side, string.Empty);
            this.SetFittingId(side, string.Empty);
            this.SetSoundProcessorIdentifier(side, string.Empty);
            this.RecipientCountry = string.Empty;
            // ClearRegistrationData throws ArgumentException for a side other than Left or Right.
            // That happens after everything above has been written and before ForgetAllSecureKeys
            // runs.
            this.ClearRegistrationData(side);
            ForgetAllSecureKeys();
        }

        /// <summary>
        /// Narrower than ClearAllInformation. It clears one side's location, the three send dates,
        /// and that side's serial, fitting id, identifier and model. Data-log dates, account flags,
        /// registration data and secure keys stay as they are, and Side.None does not throw here.
        /// </summary>
        public void ClearSpInformation(Side side)
        {
            switch (side)
            {
                case Side.Right:
                    this.LastSeenRightAtLatitude = 0.0;
                    this.LastSeenRightAtLongitude = 0.0;
                    this.LastSeenRightAccuracy = 0.0;
                    break;
                case Side.Left:
                    this.LastSeenLeftAtLatitude = 0.0;
                    this.LastSeenLeftAtLongitude = 0.0;
                    this.LastSeenLeftAccuracy = 0.0;
                    break;
            }

            // The send dates for both sides are reset, but the data-log save dates are not.
            this.LastKnownSendDateToCallanoAnalyticsPrivacy = DateTime.MinValue;
            this.LastKnownSendDateToCallanoAnalyticsLeftSide = DateTime.MinValue;
            this.LastKnownSendDateToCallanoAnalyticsRightSide = DateTime.MinValue;
            this.SetSerialNumber(side, string.Empty);
            this.SetFittingId(side, string.Empty);
            this.SetSoundProcessorIdentifier(side, string.Empty);
            this.SetSoundProcessorModel(side, string.Empty);
        }

        /// <summary>
        /// Use this value to determine which country to use when calling api.
        /// This should store the from a user (recipient) or from the clinic we pair with.
        ///
        /// Either way this should value should always contain a valid country code
        /// until we go logout or further actions are required based on locale 
        /// </summary>
        public string RecipientCountry
        {
            get => persistenceManager.GetUserSettingAsString("RecipientCountry");
            // A failed write is reported to the exception tracking service resolved from the
            // MvvmCross container, with the flattened exception attached as a text file. It is not
            // rethrown, so callers see no error.
            set
            {
                try
                {
                    persistenceManager.SetUserSetting("RecipientCountry", value);
                }
                catch (Exception exception)
                {
                    // Resolved at the time of failure rather than injected, so the IoC container
                    // must be set up before this setter can report.
                    Mvx.IoCProvider.Resolve<IExceptionTrackingService>().TrackException(exception, new Dictionary<string, string>()
                    {
                        {"Failed to write recipient country to persistance manager:", $"{exception.Message}."},
                        {"Where", "SettingsServiceBase"},
                        {"Issue", "see exception log for details."}
                    }, ErrorAttachmentLog.AttachmentWithText(exception.FlattenException(), "Exception.txt"));
                }
            }
        }

        /// <summary>
        /// With max_permission_count at 1, a single SetAlreadyAskedToGrantPermission call makes
        /// this return true.
        /// </summary>
        public bool HasAlreadyAskedToGrantPermission(PermissionType permission)
        {
            return ShownRationaleCountFor(permission) >= max_permission_count;
        }

        public void SetAlreadyAskedToGrantPermission(PermissionType permission)
        {
            IncrementShownRationaleFor(permission);
        }

        public void ClearAlreadyAskedToGrantPermission(PermissionType permission)
        {
            // Resets the counter to 0 under the same name-derived key, so
            // HasAlreadyAskedToGrantPermission reports false again.
            persistenceManager.SetUserSetting("PermissionRationale_" + Enum.GetName(typeof(PermissionType), permission), 0);
        }

        /// <summary>
        /// The key is "PermissionRationale_" plus the enum member name, and a missing entry reads
        /// as 0. A value with no named member gives a null name, so all such values share the bare
        /// prefix key.
        /// </summary>
        private int ShownRationaleCountFor(PermissionType permissionType)
        {
            return persistenceManager.GetUserSettingAsInt("PermissionRationale_" + Enum.GetName(typeof(PermissionType), permissionType), 0);
        }

        /// <summary>
        /// Read-then-write with no lock, so it counts one call at a time.
        /// </summary>
        private void IncrementShownRationaleFor(PermissionType permissionType)
        {
            var permissionCount = ShownRationaleCountFor(permissionType);
            // The count is capped at max_permission_count + 1. With the limit at 1, calls go 0,
            // then 1, then 2, then stay at 2, so repeated calls never overflow and the threshold
            // check stays true.
            persistenceManager.SetUserSetting("PermissionRationale_" + Enum.GetName(typeof(PermissionType), permissionType), Math.Min(max_permission_count + 1, permissionCount + 1));
        }

        /// <summary>
        /// Blanks the side's submitted serial first. That call throws for unsupported sides before
        /// either availability flag is touched.
        /// </summary>
        private void ClearRegistrationData(Side side)
        {
            // Goes through the throwing setter, so only Left or Right may reach this method.
            SetSubmittedRegistrationSerialnumber(side, string.Empty);
            switch (side)
            {
                case Side.Right:
                    DeviceRegistrationIsAvailableRightSide = false;
                    break;
                case Side.Left:
                    DeviceRegistrationIsAvailableLeftSide = false;
                    break;
            }
        }

        /// <summary>
        /// Raised only after a changed value has been stored by the CurrentEnvironment setter.
        /// </summary>
        public event EventHandler CurrentEnvironmentChanged;

        public Environment CurrentEnvironment
        {
            // Reads Prod when nothing is stored.
            get => persistenceManager.GetUserSettingAsEnum("CurrentEnvironment", Environment.Prod);
            set
            {
                // The guard checks the currently stored environment, not the new value. If logging
                // is off for the current one, every change is refused here.
                if (!Constants.IsLoggingEnabledForEnvironment(CurrentEnvironment))
                {
                    return;
                }
                // Equal values return early, so the event fires only on a real change.
                if (CurrentEnvironment == value)
                {
                    return;
                }
                persistenceManager.SetUserSetting("CurrentEnvironment", value);
                // Handlers run synchronously after the new value is stored, so they read the new
                // CurrentEnvironment.
                CurrentEnvironmentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// These three are recomputed from the stored environment on every read, so they follow
        /// CurrentEnvironment changes without caching.
        /// </summary>
        public bool LoggingEnabled => Constants.IsLoggingEnabledForEnvironment(CurrentEnvironment);
        public bool InternalTestingMenuEnabled => Constants.InternalTestingMenuEnabled(CurrentEnvironment);
        public bool CallanoAnalyticsProdEnvironmentEnabled => Constants.IsCallanoAnalyticsEnabledForEnvironment(CurrentEnvironment);
    }
}
