// Stand-in for Xamarin.Essentials' DeviceDisplay on Android: the screen of the Android stand-in (its density from the
// app's display metrics, xxhdpi: 3) and the keep-screen-on flag, which it holds.
using Android.App;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }

        public static DisplayInfo MainDisplayInfo =>
            new DisplayInfo((double)Application.Context.Resources.DisplayMetrics.DensityDpi / (double)Android.Util.DisplayMetricsDensity.Default);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double density)
        {
            Density = density;
        }

        public double Density { get; }
    }
}
