// Stand-in for Xamarin.Forms' Device: the platform the app runs on (Android unless the host sets another).
namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        public static string RuntimePlatform { get; set; } = Android;
    }
}
