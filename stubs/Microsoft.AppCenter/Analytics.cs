// Stand-in for Microsoft.AppCenter.Analytics: an event the app tracks goes to the standard error output instead of the
// AppCenter service, while analytics are enabled.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        private static bool enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            Analytics.enabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An event needs a name.", nameof(name));
            }
            if (enabled)
            {
                Console.Error.WriteLine($"[AppCenter.Analytics] {name}");
            }
        }
    }
}
