// Stand-in for Syncfusion's badge view (Syncfusion.XForms.BadgeView): a view that shows a badge text (a count) on its
// content, placed and coloured by its BadgeSettings. Nothing is drawn.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
    public class SfBadgeView : ContentView
    {
        public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(SfBadgeView));
        public static readonly BindableProperty BadgeSettingsProperty = BindableProperty.Create(nameof(BadgeSettings), typeof(BadgeSetting), typeof(SfBadgeView));

        public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }

        public BadgeSetting BadgeSettings { get => (BadgeSetting)GetValue(BadgeSettingsProperty); set => SetValue(BadgeSettingsProperty, value); }
    }

    public class BadgeSetting : BindableObject
    {
        public static readonly BindableProperty BadgeAlignmentProperty = BindableProperty.Create(nameof(BadgeAlignment), typeof(BadgeAlignment), typeof(BadgeSetting), BadgeAlignment.Center);
        public static readonly BindableProperty BadgePositionProperty = BindableProperty.Create(nameof(BadgePosition), typeof(BadgePosition), typeof(BadgeSetting), BadgePosition.BottomLeft);
        public static readonly BindableProperty BadgeTypeProperty = BindableProperty.Create(nameof(BadgeType), typeof(BadgeType), typeof(BadgeSetting), BadgeType.Warning);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(BadgeSetting), Color.Default);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(BadgeSetting), FontAttributes.None);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BadgeSetting), 12d);
        public static readonly BindableProperty TextPaddingProperty = BindableProperty.Create(nameof(TextPadding), typeof(Thickness), typeof(BadgeSetting), default(Thickness));
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(Point), typeof(BadgeSetting), default(Point));

        public BadgeAlignment BadgeAlignment { get => (BadgeAlignment)GetValue(BadgeAlignmentProperty); set => SetValue(BadgeAlignmentProperty, value); }

        public BadgePosition BadgePosition { get => (BadgePosition)GetValue(BadgePositionProperty); set => SetValue(BadgePositionProperty, value); }

        public BadgeType BadgeType { get => (BadgeType)GetValue(BadgeTypeProperty); set => SetValue(BadgeTypeProperty, value); }

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public Thickness TextPadding { get => (Thickness)GetValue(TextPaddingProperty); set => SetValue(TextPaddingProperty, value); }

        public Point Offset { get => (Point)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
    }

    /// <summary>
    /// Each of these three enums has a single member here, while the library's BadgeAlignment,
    /// BadgePosition and BadgeType offer several (such as Start and End, the other corners, Error
    /// or Success), so code or XAML that names any other value fails against this stub.
    /// </summary>
    public enum BadgeAlignment
    {
        Center,
    }

    public enum BadgePosition
    {
        BottomLeft,
    }

    public enum BadgeType
    {
        Warning,
    }
}
