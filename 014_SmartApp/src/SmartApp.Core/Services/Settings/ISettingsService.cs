/*
 * Declares the app's settings contract. Flags, per-side sound processor data and timestamps are
 * plain get/set properties. Build and device facts are get-only. Other values are reached through
 * methods keyed by Side, PermissionType or TokenType. Token, push-key and account-id accessors
 * return Task, so callers must await them, while the property and profile accessors are
 * synchronous. Left and right values live either in separate members or behind a Side argument.
 */
using System;
using System.Threading.Tasks;
using SmartApp.Core.Models.Profile;
using SmartApp.Core.Services.Connection;

namespace SmartApp.Core.Services.Settings
{
    public interface ISettingsService
    {
        bool DemoMode { get; set; }

        bool DemoModeIsBilateral { get; set; }

        bool UserHasSelectedSendAnalytics { get; set; }

        bool UserReviewedCustomerService { get; set; }

        bool UserReviewedHomeView { get; set; }

        /// <summary>
        /// Each side's last-seen position is kept as three separate doubles: longitude, latitude
        /// and accuracy.
        /// </summary>
        Double LastSeenLeftAtLongitude { get; set; }

        Double LastSeenLeftAtLatitude { get; set; }

        Double LastSeenLeftAccuracy { get; set; }

        Double LastSeenRightAtLongitude { get; set; }

        Double LastSeenRightAtLatitude { get; set; }

        Double LastSeenRightAccuracy { get; set; }

        /// <summary>
        /// Serial and fitting id are offered both as per-side properties here and through the
        /// Side-keyed GetSerialNumber and GetFittingId methods below.
        /// </summary>
        string SerialLeftSide { get; set; }

        string FittingIdLeftSide { get; set; }

        string SerialRightSide { get; set; }

        string FittingIdRightSide { get; set; }

        int ApplicationStartCount { get; set; }

        /// <summary>
        /// Build and release facts are get-only, so callers cannot change them through this
        /// contract.
        /// </summary>
        string ApplicationVersion { get; }

        string ApplicationBuildNumber { get; }

        DateTime? ApplicationBuildDate { get; }
        
        string ApplicationArticleNumberGlobalVersion { get; }

        string ApplicationArticleNumberChinaVersion { get; }
        
        string ApplicationPlatform { get; }

        string ApplicationUdiNumberGlobalVersion { get; }

        string ApplicationUdiNumberChinaVersion { get; }

        string RepositoryVersion { get; set; }

        bool NotificationsAreEnabled { get; set; }
        
        bool NotificationAreScheduled { get; set; }

        string ActivationCode { get; set; }

        bool UserReviewedWelcomeScreen { get; set; }

        bool UserAcknowledgedOtcWarningText { get; set; }

        bool UserReviewedPrivacyScreen { get; set; }

        bool UserViewedSecurityWarning { get; set; }

        bool UserReviewedBackgroundLocation { get; set; }

        string PushDeviceToken { get; set; }

        string ConnectionMode { get; set; }

        /// <summary>
        /// These device facts are get-only, and no setter is offered for them.
        /// </summary>
        DeviceCountry DeviceCountry { get; }
        
        DeviceLocale DeviceLocale { get; }

        string DeviceIdentifier { get; } 
        
        bool IsDeviceJailbroken { get; }

        bool IsDeviceProtected { get; }

        /// <summary>
        /// Permission prompts are tracked per PermissionType through a has/set/clear trio, not one
        /// property per permission.
        /// </summary>
        bool HasAlreadyAskedToGrantPermission(PermissionType permission);

        void SetAlreadyAskedToGrantPermission(PermissionType permission);

        void ClearAlreadyAskedToGrantPermission(PermissionType permission);

        /// <summary>
        /// These timestamps are non-nullable DateTime, so an unset date cannot be null and must be
        /// some DateTime value such as default.
        /// </summary>
        DateTime LastKnownSendDateToCallanoAnalyticsLeftSide { get; set; }

        DateTime LastKnownSendDateToCallanoAnalyticsRightSide { get; set; }
       
        DateTime LastKnownSaveDateOfDataLogRightSide { get; set; }

        DateTime LastKnownSaveDateOfDataLogLeftSide { get; set; }

        DateTime LastKnownSendDateToCallanoAnalyticsPrivacy { get; set; }
       
        DateTime LastKnownSendDateOfAppRegistration { get; set; }

        string RecipientCountry { get; set; }

        bool ShouldIndicateSoundProcessorIsInFittingMode { get; set; }

        bool DirectNavigateToRlaFlowEnabled { get; }

        string PreferredRunTimeLogLevel { get; set; }

        bool DoNotShowReadPhoneStatePermissionRationaleAgain { get; set; }

        bool DoNotShowNotificationPermissionRationaleAgain { get; set; }

        bool DoNotShowScheduleExactAlarmsPermissionRationaleAgain { get; set; }

        SoundProcessorFamily LastConnectedSoundProcessorFamily { get; set; }

        SoundProcessorModel InitialSoundProcessorModelSetup { get; set; }

        string GetSoundProcessorIdentifier(Side side);

        void SetSoundProcessorIdentifier(Side side, String identifier);

        ContentSetting GetContentSetting();

        /// <summary>
        /// The setter takes a string while GetContentSetting returns a ContentSetting, so the
        /// conversion happens inside the implementation.
        /// </summary>
        void SetContentSetting(string fromModel);

        String GetSerialNumber(Side side);

        void SetSerialNumber(Side side, string serialNumber);

        /// <summary>
        /// Answers for both sides in one call, unlike the Side-keyed serial accessors around it.
        /// </summary>
        Boolean HasAnySoundProcessorSerialNumberStored();

        string GetFittingId(Side side);

        void SetFittingId(Side side, string fittingId);

        /// <summary>
        /// Two per-side clear operations are declared, ClearAllInformation and ClearSpInformation;
        /// which values each one removes is up to the implementation.
        /// </summary>
        void ClearAllInformation(Side side);

        void ClearSpInformation(Side side);

        Task<string> GetSecureToken(TokenType tokenType);

        Task SetSecureToken(TokenType tokenType, string value);

        /// <summary>
        /// The push token has two slots, pending and registered, and each has its own async getter
        /// and setter.
        /// </summary>
        Task<string> GetPendingSecurePushToken();

        Task SetPendingSecurePushToken(string value);

        Task SetRegisteredSecurePushToken(string value);

        Task<string> GetRegisteredSecurePushToken();

        Task<string> GetSecurePushSymmetricKey();

        Task SetSecurePushSymmetricKey(string value);

        User GetUserProfile();

        void SetUserProfile(User user);

        void SetSoundProcessorModel(Side side, string model);

        string GetSoundProcessorModel(Side side);

        /// <summary>
        /// Only a getter is declared for the cached account id; this contract has no matching
        /// setter.
        /// </summary>
        Task<string> GetSecureCachedAccountCallanoId();

        bool IsReleaseVersionToChina { get; }
    }
}
