// Stand-in for Xamarin.Essentials' AppInfo on Android: the installed app as the phone's package manager knows it
// (version name and code of the Android stand-in's package); its name is the app's label, "SmartApp" (the app has no
// manifest here to carry one).
using Android.App;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>
        /// Fixed here; Essentials reads the app's label.
        /// </summary>
        public static string Name => "SmartApp";

        public static string VersionString => Package.VersionName;

        public static string BuildString => Package.VersionCode.ToString(System.Globalization.CultureInfo.InvariantCulture);

        private static PackageInfo Package => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
    }
}
