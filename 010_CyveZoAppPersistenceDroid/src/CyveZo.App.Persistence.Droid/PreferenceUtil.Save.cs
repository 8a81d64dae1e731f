/*
 * Each overload writes one typed value under a key to the preferences returned by
 * GetPreferencesFromContext. Every write goes through its own editor.
 */
using Android.Content;

namespace Persistence.Droid
{
    public static partial class PreferenceUtil
    {
        private static void SavePreferenceVal(Context mContext, string preferenceName, long preferenceValue)
        {
            var editor = GetPreferencesFromContext(mContext).Edit();
            editor.PutLong(preferenceName, preferenceValue);
            // Apply updates the in-memory preferences at once and writes them to storage
            // asynchronously. It reports no success or failure, unlike Commit.
            editor.Apply();
        }

        private static void SavePreferenceVal(Context mContext, string preferenceName, int preferenceValue)
        {
            var editor = GetPreferencesFromContext(mContext).Edit();
            editor.PutInt(preferenceName, preferenceValue);
            editor.Apply();
        }

        private static void SavePreferenceVal(Context mContext, string preferenceName, string preferenceValue)
        {
            var editor = GetPreferencesFromContext(mContext).Edit();
            editor.PutString(preferenceName, preferenceValue);
            editor.Apply();
        }

        private static void SavePreferenceVal(Context mContext, string preferenceName, bool preferenceValue)
        {
            var editor = GetPreferencesFromContext(mContext).Edit();
            editor.PutBoolean(preferenceName, preferenceValue);
            editor.Apply();
        }
    }
}
