// Stand-in for Xamarin.Forms' brushes: what a view is painted with; for now a linear gradient, its stops in order.
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public abstract class Brush
    {
    }

    public class LinearGradientBrush : Brush
    {
        public IList<GradientStop> GradientStops { get; } = new List<GradientStop>();
    }

    public class GradientStop
    {
        public GradientStop(Color color, float offset)
        {
            Color = color;
            Offset = offset;
        }

        public Color Color { get; }

        public float Offset { get; }
    }
}
