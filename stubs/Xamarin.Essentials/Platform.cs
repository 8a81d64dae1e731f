// Stand-in for Xamarin.Essentials' Platform on Android: the activity the app shows, as the start hands it over
// (Platform.Init(activity, bundle) in the activity's OnCreate); null until then.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
    }
}
