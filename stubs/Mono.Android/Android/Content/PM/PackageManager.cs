// Stand-in for Android.Content.PM PackageManager (Mono.Android): the installed app's package (its version and its
// manifest's meta-data) and the permissions the phone's user has granted it.
//
// Permissions: one state per permission, Granted unless a test sets another (SetPermissionState). The stand-in phone
// runs API 33, where Bluetooth scanning/connecting, location, phone state and notifications are runtime permissions the
// user answers in a dialog; the stand-in plays a user who has allowed what the app asked for (the ones a phone grants
// at install, such as BLUETOOTH on older APIs, are granted anyway). A test plays a user who refused by setting Denied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Android.OS;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 128
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }

        public int VersionCode { get; internal set; }

        public long LongVersionCode { get; internal set; }
    }

    public sealed class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        /// <summary>The manifest's meta-data; null unless asked for with <see cref="PackageInfoFlags.MetaData"/>.</summary>
        public Bundle MetaData { get; internal set; }
    }

    public sealed class PackageManager : Java.Lang.Object
    {
        private static readonly Dictionary<string, Permission> permissions = new Dictionary<string, Permission>();

        /// <summary>
        /// The installed app as the phone knows it: version from the program's entry assembly (1.0, code 1 without one);
        /// meta-data "baha.build.date", the date that assembly was built (written).
        /// </summary>
        private static readonly Lazy<(string VersionName, int VersionCode, DateTime BuildDate)> app = new Lazy<(string, int, DateTime)>(() =>
        {
            var entry = Assembly.GetEntryAssembly();
            var version = entry?.GetName().Version ?? new Version(1, 0);
            var built = entry != null && File.Exists(entry.Location) ? File.GetLastWriteTimeUtc(entry.Location) : DateTime.UtcNow;
            return ($"{version.Major}.{Math.Max(0, version.Minor)}", Math.Max(1, version.Major * 10000 + Math.Max(0, version.Minor) * 100 + Math.Max(0, version.Build)), built);
        });

        private readonly string _packageName;

        internal PackageManager(string packageName)
        {
            _packageName = packageName;
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            Installed(packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = app.Value.VersionName,
                VersionCode = app.Value.VersionCode,
                LongVersionCode = app.Value.VersionCode
            };
        }

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            Installed(packageName);
            Bundle metaData = null;
            if (flags.HasFlag(PackageInfoFlags.MetaData))
            {
                metaData = new Bundle();
                metaData.PutString("baha.build.date", app.Value.BuildDate.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            }
            return new ApplicationInfo { PackageName = packageName, MetaData = metaData };
        }

        /// <summary>Only the app itself is installed; Android throws NameNotFoundException for any other package.</summary>
        private void Installed(string packageName)
        {
            if (packageName != _packageName)
            {
                throw new InvalidOperationException($"NameNotFoundException: {packageName}");
            }
        }

        /// <summary>Stand-in only: whether the user has granted the app this permission (Granted unless set otherwise).</summary>
        public static Permission GetPermissionState(string permission)
        {
            lock (permissions)
            {
                return permissions.TryGetValue(permission, out var state) ? state : Permission.Granted;
            }
        }

        /// <summary>Stand-in only: the user grants or refuses the app a permission (in the dialog or the phone's settings).</summary>
        public static void SetPermissionState(string permission, Permission state)
        {
            lock (permissions)
            {
                permissions[permission] = state;
            }
        }
    }
}
