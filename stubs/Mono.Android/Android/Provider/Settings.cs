// Stand-in for Android.Provider.Settings (Mono.Android): the phone's secure settings, of which the app reads the device
// id (ANDROID_ID: 16 hex digits, the same for the life of the stand-in phone), and the action that opens an app's page in
// the phone's Settings app.
using System.Collections.Generic;
using Android.Content;

namespace Android.Provider
{
    public sealed class Settings
    {
        /// <summary>The intent action that opens an app's page in the phone's Settings app (data: package:&lt;name&gt;).</summary>
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        private Settings()
        {
        }

        public sealed class Secure
        {
            public const string AndroidId = "android_id";

            private static readonly Dictionary<string, string> values = new Dictionary<string, string>
            {
                [AndroidId] = "5c0ffee15ba7e1d9"
            };

            private Secure()
            {
            }

            public static string GetString(ContentResolver resolver, string name)
            {
                lock (values)
                {
                    return values.TryGetValue(name, out var value) ? value : null;
                }
            }
        }
    }
}
