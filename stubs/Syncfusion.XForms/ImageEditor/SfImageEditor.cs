// Stand-in for Syncfusion's image editor (Syncfusion.SfImageEditor.XForms.SfImageEditor): a view that holds the image
// it edits (Source). Nothing is drawn or edited.
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class SfImageEditor : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }
}
