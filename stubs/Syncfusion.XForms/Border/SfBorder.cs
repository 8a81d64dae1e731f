// Stand-in for Syncfusion's border (Syncfusion.XForms.Border.SfBorder): a view around one content view, with the
// rounding of its corners (a Thickness: left top, right top, left bottom, right bottom). Nothing is drawn.
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    public class SfBorder : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfBorder), default(Thickness));

        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
