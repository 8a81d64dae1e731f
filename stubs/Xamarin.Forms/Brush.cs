// Stand-in for Xamarin.Forms' brushes: what a view is painted with: one colour (written in XAML as a colour) or a
// linear gradient, its stops in order between a start and an end point.
using System.Collections.Generic;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(BrushTypeConverter))]
    public abstract class Brush : BindableObject
    {
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    [ContentProperty(nameof(GradientStops))]
    public class LinearGradientBrush : Brush
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; } = new Point(1, 1);

        public IList<GradientStop> GradientStops { get; set; } = new List<GradientStop>();
    }

    public class GradientStop : BindableObject
    {
        public GradientStop()
        {
        }

        public GradientStop(Color color, float offset)
        {
            Color = color;
            Offset = offset;
        }

        public Color Color { get; set; }

        public float Offset { get; set; }
    }

    public sealed class BrushTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => new SolidColorBrush((Color)new ColorTypeConverter().ConvertFromInvariantString(value));
    }
}
