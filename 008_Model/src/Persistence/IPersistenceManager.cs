/*
 * The contract offers typed getters and setters over string keys, with and without defaults. It
 * also has a change event, a prefix-style lookup, a flush and three members for test firmware
 * data. Implementations decide how values are stored and typed.
 */
using System;
using System.Collections.Generic;
using CyveZo.App.Persistence;

namespace Persistence
{
    /// <summary>
    /// The user settings of the app, kept by the platform (key and typed value).
    /// </summary>
    public interface IPersistenceManager
    {
        /// <summary>
        /// Raised with either the new value (Changed) or a deletion (Deleted).
        /// </summary>
        event EventHandler<UserSettingsChangedEventArgs> OnUserSettingChanged;

        string MainBundleIdentifier { get; }

        /// <summary>
        /// What matches the wildcard is left to the implementation, which is why DeviceStorage
        /// filters the result again by prefix.
        /// </summary>
        KeyValuePair<string, object>[] GetUserSettingsForStringWildCard(string wildCard);

        /// <summary>
        /// The overloads without a default leave the missing-key result to the implementation.
        /// DeviceStorage treats a null or empty string as absent.
        /// </summary>
        string GetUserSettingAsString(string preferenceName);
        string GetUserSettingAsString(string preferenceName, string defaultValue);
        int GetUserSettingAsInt(string preferenceName);
        int GetUserSettingAsInt(string preferenceName, int defaultValue);
        bool GetUserSettingAsBool(string preferenceName);
        bool GetUserSettingAsBool(string preferenceName, bool defaultValue);
        /// <summary>
        /// Unlike the plain bool getters, this one can return null.
        /// </summary>
        bool? GetUserSettingAsBoolNullable(string preferenceName);
        double GetUserSettingAsDouble(string preferenceName);
        double GetUserSettingAsDouble(string preferenceName, double defaultValue);
        TEnum GetUserSettingAsEnum<TEnum>(string preferenceName) where TEnum : Enum;
        TEnum GetUserSettingAsEnum<TEnum>(string preferenceName, TEnum defaultValue) where TEnum : Enum;

        void SetUserSetting(string preferenceName, string preferenceValue);
        void SetUserSetting(string preferenceName, int preferenceValue);
        void SetUserSetting(string preferenceName, bool preferenceValue);
        void SetUserSetting(string preferenceName, double preferenceValue);
        void SetUserSetting<TEnum>(string preferenceName, TEnum preferenceValue) where TEnum : Enum;

        void DeleteUserSetting(string preferenceName);
        void FlushUserSettings();

        string GetTestFirmwareUpdateData();
        string GetTestFirmwareRestoreData();
        void SetTestFirmwareData(string key, string value);
    }
}
