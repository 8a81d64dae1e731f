// Stand-in for Android.Content.Res (Mono.Android): the app's resources as the phone configures them (its locales, the
// screen's density) and its assets. The phone's locale is the one of the culture this program runs in; the assets are
// the files under the folder "assets" next to the program (AssetManager.Root), as the APK would carry them.
using System;
using System.IO;
using Android.OS;
using Android.Util;

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        internal static readonly Resources Phone = new Resources();

        private Resources()
        {
        }

        public Configuration Configuration { get; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public LocaleList Locales => new LocaleList(Java.Util.Locale.Current());
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager App = new AssetManager();

        private AssetManager()
        {
        }

        /// <summary>Stand-in only: the folder the app's assets are read from.</summary>
        public static string Root { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "assets");

        /// <summary>Opens an asset by its path inside the assets (forward slashes); throws FileNotFoundException without it.</summary>
        public Stream Open(string fileName) => File.OpenRead(System.IO.Path.Combine(Root, fileName.Replace('/', System.IO.Path.DirectorySeparatorChar)));
    }
}
