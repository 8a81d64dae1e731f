// Stand-in for Android.Util (Mono.Android): the screen's metrics and the attributes a view is inflated with. The
// stand-in's screen is an xxhdpi phone screen (480 dpi).
namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Default = 160,
        Xxhdpi = 480
    }

    public sealed class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetricsDensity DensityDpi { get; } = DisplayMetricsDensity.Xxhdpi;
    }

    /// <summary>The XML attributes of a view in its layout; the stand-in inflates no layouts, so it holds none.</summary>
    public interface IAttributeSet
    {
    }
}
