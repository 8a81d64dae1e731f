// Stand-in for Microsoft.AppCenter.Analytics: an event the app tracks goes to the standard error output instead of the
// AppCenter service.
using System;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An event needs a name.", nameof(name));
            }
            Console.Error.WriteLine($"[AppCenter.Analytics] {name}");
        }
    }
}
