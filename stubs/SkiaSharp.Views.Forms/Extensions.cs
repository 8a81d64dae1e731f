// Stand-in for SkiaSharp.Views.Forms' Extensions: a Xamarin.Forms colour as a SkiaSharp colour.
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
            => new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
