/*
 * Reads and writes typed entries in the app's private SharedPreferences file, named after the
 * package plus "_preferences", which is the name Android uses for default shared preferences. Each
 * accessor reopens that store from the given Context, so callers keep no handle between calls.
 * Doubles are stored as the raw 64-bit pattern of a long, so a double key must be read back
 * through GetPreferenceAsDouble.
 */
using Android.Content;
using System.Collections.Generic;

namespace Persistence.Droid
{
    public static partial class PreferenceUtil
    {
        private static string GetDefaultSharedPreferencesName(Context mContext)
        {
            return mContext.PackageName + "_preferences";
        }
        
        private static ISharedPreferences GetPreferencesFromContext(Context mContext)
        {
            // Private mode restricts the file to this app, and the store is fetched on every call
            // rather than cached.
            return mContext.GetSharedPreferences(GetDefaultSharedPreferencesName(mContext), FileCreationMode.Private);
        }
        
        public static IDictionary<string, object> GetPreferences(Context mContext)
        {
            return GetPreferencesFromContext(mContext).All;
        }

        public static string GetPreferenceAsString(Context mContext, string preferenceName,
            string defaultValue = "")
        {
            // Returns the default when the key is absent; a null default can still come back
            // despite the null-forgiving operator.
            return GetPreferencesFromContext(mContext).GetString(preferenceName, defaultValue)!;
        }

        public static int GetPreferenceAsInt(Context mContext, string preferenceName, int defaultValue = -1)
        {
            return GetPreferencesFromContext(mContext).GetInt(preferenceName, defaultValue);
        }

        public static double GetPreferenceAsDouble(Context mContext, string preferenceName, double defaultValue = -1)
        {
            // Keeps the exact bits: 1.5 is stored as 0x3FF8000000000000, and the default is
            // encoded the same way, so a missing key decodes back to defaultValue.
            return System.BitConverter.Int64BitsToDouble(
                GetPreferencesFromContext(mContext).GetLong(
                    preferenceName,
                System.BitConverter.DoubleToInt64Bits( defaultValue)));
        }

        public static bool? GetPreferenceAsBoolNullable(Context mContext, string preferenceName)
        {
            var prefs = GetPreferencesFromContext(mContext);

            // Checking Contains first distinguishes a missing key from a stored false; the false
            // passed to GetBoolean is never used.
            return prefs.Contains(preferenceName) ? prefs.GetBoolean(preferenceName, false) : null;
        }

        public static bool GetPreferenceAsBool(Context mContext, string preferenceName, bool defaultValue = false)
        {
            return GetPreferencesFromContext(mContext).GetBoolean(preferenceName, defaultValue);
        }

        public static void SavePreference(Context mContext, string preferenceName, double preferenceValue)
        {
            SavePreferenceVal(mContext, preferenceName, System.BitConverter.DoubleToInt64Bits(preferenceValue));
        }
        
        public static void SavePreference(Context mContext, string preferenceName, int preferenceValue)
        {
            SavePreferenceVal(mContext, preferenceName, preferenceValue);
        }

        public static void SavePreference(Context mContext, string preferenceName, string preferenceValue)
        {
            SavePreferenceVal(mContext, preferenceName, preferenceValue);
        }

        public static void SavePreference(Context mContext, string preferenceName, bool preferenceValue)
        {
            SavePreferenceVal(mContext, preferenceName, preferenceValue);
        }

        public static void RemovePreference(Context mContext, string preferenceName)
        {
            var editor = GetPreferencesFromContext(mContext).Edit();
            editor?.Remove(preferenceName);
            // Apply does not wait for the disk write.
            editor?.Apply();
        }
    }
}
