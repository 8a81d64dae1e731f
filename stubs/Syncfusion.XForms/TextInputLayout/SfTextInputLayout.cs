// Stand-in for Syncfusion's text input layout (Syncfusion.XForms.TextInputLayout.SfTextInputLayout): a frame around
// one input view (its content, an Entry) with a helper text and the look of its container. Nothing is drawn.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HelperTextProperty = BindableProperty.Create(nameof(HelperText), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty FocusedStrokeWidthProperty = BindableProperty.Create(nameof(FocusedStrokeWidth), typeof(double), typeof(SfTextInputLayout), 2d);
        public static readonly BindableProperty FocusedColorProperty = BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);
        public static readonly BindableProperty ContainerTypeProperty = BindableProperty.Create(nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);
        public static readonly BindableProperty OutlineCornerRadiusProperty = BindableProperty.Create(nameof(OutlineCornerRadius), typeof(double), typeof(SfTextInputLayout), 4d);
        public static readonly BindableProperty ContainerBackgroundColorProperty = BindableProperty.Create(nameof(ContainerBackgroundColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }

        public double FocusedStrokeWidth { get => (double)GetValue(FocusedStrokeWidthProperty); set => SetValue(FocusedStrokeWidthProperty, value); }

        public Color FocusedColor { get => (Color)GetValue(FocusedColorProperty); set => SetValue(FocusedColorProperty, value); }

        public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }

        public double OutlineCornerRadius { get => (double)GetValue(OutlineCornerRadiusProperty); set => SetValue(OutlineCornerRadiusProperty, value); }

        public Color ContainerBackgroundColor { get => (Color)GetValue(ContainerBackgroundColorProperty); set => SetValue(ContainerBackgroundColorProperty, value); }
    }

    public enum ContainerType
    {
        Filled,
    }
}
