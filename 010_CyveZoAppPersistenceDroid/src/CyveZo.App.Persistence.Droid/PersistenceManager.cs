/*
 * Exposes the app's user settings on Android by sending every read, write and delete to the static
 * PreferenceUtil helpers, passing the Context given at construction so each call works on the same
 * preferences store. Reads without an explicit default fall back to the helper's defaults or to
 * values fixed here, and enum settings are stored as strings. Each user-setting write or delete
 * raises OnUserSettingChanged after the store call returns, while the test firmware methods use
 * the same store without raising it.
 */
using Android.Content;
using System.Collections.Generic;
using System.Linq;
using CyveZo.App.Persistence;

namespace Persistence.Droid
{
    public class PersistenceManager : IPersistenceManager
    {
        /// <summary>
        /// Supplies the package name and the preferences store for every call made by this object.
        /// </summary>
        private readonly Context _context;

        /// <summary>
        /// Raised synchronously after each SetUserSetting and DeleteUserSetting call, with
        /// arguments built by UserSettingsChangedEventArgs.Changed or Deleted; if the store call
        /// throws, the event is not raised.
        /// </summary>
        public event System.EventHandler<UserSettingsChangedEventArgs> OnUserSettingChanged;

        public PersistenceManager(Context context)
        { 
            _context = context;
        }

        public string MainBundleIdentifier
        {
            get { return _context.PackageName; }
        }

        public KeyValuePair<string, object>[] GetUserSettingsForStringWildCard(string wildCard)
        {
            // Matches by plain, case-sensitive substring rather than a pattern: "volume" matches
            // both "volume" and "sound_volume", an empty string matches every key, and null throws
            // ArgumentNullException.
            return PreferenceUtil
               .GetPreferences(_context)
               .Where(x => x.Key.Contains(wildCard))
               .Select(x => new KeyValuePair<string, object>(x.Key.ToString(), x.Value))
               .ToArray();
        }

        public string GetUserSettingAsString(string preferenceName)
        {
            return PreferenceUtil.GetPreferenceAsString(_context, preferenceName);
        }

        /// <summary>
        /// A missing key yields PreferenceUtil's default of -1.
        /// </summary>
        public int GetUserSettingAsInt(string preferenceName)
        {
            return PreferenceUtil.GetPreferenceAsInt(_context, preferenceName);
        }

        public bool GetUserSettingAsBool(string preferenceName)
        {
            return PreferenceUtil.GetPreferenceAsBool(_context, preferenceName);
        }

        public bool? GetUserSettingAsBoolNullable(string preferenceName)
        {
            return PreferenceUtil.GetPreferenceAsBoolNullable(_context, preferenceName);
        }

        public TEnum GetUserSettingAsEnum<TEnum>(string preferenceName) where TEnum : System.Enum
        {
            // Falls back to the enum's zero value when the stored text is missing or does not
            // parse.
            return GetUserSettingAsEnum<TEnum>(preferenceName, default);
        }

        public TEnum GetUserSettingAsEnum<TEnum>(string preferenceName, TEnum defaultValue) where TEnum : System.Enum
        {
            // A missing key comes back as the empty string, which never parses, so the fallback is
            // returned.
            string value = GetUserSettingAsString(preferenceName);

            // Parsing is case-sensitive and also accepts numeric text, so a stored "3" yields the
            // value 3 even if no member has that value.
            if (System.Enum.TryParse(typeof(TEnum), value, out var result) == false)
            {
                return defaultValue;
            }

            return (TEnum)result;
        }

        public double GetUserSettingAsDouble(string preferenceName)
        {
            // Falls back to 0, not to PreferenceUtil's own default of -1.
            return GetUserSettingAsDouble(preferenceName, 0);
        }

        public double GetUserSettingAsDouble(string preferenceName, double defaultValue)
        {
            return PreferenceUtil.GetPreferenceAsDouble(_context, preferenceName, defaultValue);
        }

        public void SetUserSetting(string preferenceName, string preferenceValue)
        {
            PreferenceUtil.SavePreference(_context, preferenceName, preferenceValue);
            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed(preferenceName, preferenceValue));
        }

        public void SetUserSetting(string preferenceName, int preferenceValue)
        {
            PreferenceUtil.SavePreference(_context, preferenceName, preferenceValue);
            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed(preferenceName, preferenceValue));
        }

        public void SetUserSetting(string preferenceName, bool preferenceValue)
        {
            PreferenceUtil.SavePreference(_context, preferenceName, preferenceValue);
            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed(preferenceName, preferenceValue));
        }

        public void SetUserSetting<TEnum>(string preferenceName, TEnum preferenceValue) where TEnum : System.Enum
        {
            // Stores the member name through the string overload, so listeners receive that string
            // rather than the enum value.
            SetUserSetting(preferenceName, preferenceValue.ToString());
        }

        public void SetUserSetting(string preferenceName, double preferenceValue)
        {
            PreferenceUtil.SavePreference(_context, preferenceName, preferenceValue);
            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Changed(preferenceName, preferenceValue));
        }


        public void DeleteUserSetting(string preferenceName)
        {
            PreferenceUtil.RemovePreference(_context, preferenceName);
            OnUserSettingChanged?.Invoke(this, UserSettingsChangedEventArgs.Deleted(preferenceName));
        }

        public void FlushUserSettings()
        {
            // Do nothing
        }

        public string GetUserSettingAsString(string preferenceName, string defaultValue)
        {
            return PreferenceUtil.GetPreferenceAsString(_context, preferenceName, defaultValue);
        }

        public int GetUserSettingAsInt(string preferenceName, int defaultValue)
        {
            return PreferenceUtil.GetPreferenceAsInt(_context, preferenceName, defaultValue);
        }

        public bool GetUserSettingAsBool(string preferenceName, bool defaultValue)
        {
            return PreferenceUtil.GetPreferenceAsBool(_context, preferenceName, defaultValue);
        }

        /// <inheritdoc/>
        public string GetTestFirmwareUpdateData()
        {
            // The null default makes a missing key return null instead of the empty string that
            // GetUserSettingAsString returns.
            return PreferenceUtil.GetPreferenceAsString(_context, "update_firmware", null);
        }

        /// <inheritdoc/>
        public string GetTestFirmwareRestoreData()
        {
            return PreferenceUtil.GetPreferenceAsString(_context, "restore_firmware", null);
        }

        /// <inheritdoc/>
        public void SetTestFirmwareData(string key, string value)
        {
            // Writes any key without raising OnUserSettingChanged.
            PreferenceUtil
                .SavePreference(_context, key, value);
        }
    }
}
