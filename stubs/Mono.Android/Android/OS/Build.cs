// Stand-in for Android.OS.Build (Mono.Android): the phone this program runs on.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        P = 28,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Model => "SmartApp Host";
        public static string RadioVersion => "stand-in";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
            public static string Sdk => ((int)SdkInt).ToString();
            public static string Codename => "REL";
        }
    }
}
