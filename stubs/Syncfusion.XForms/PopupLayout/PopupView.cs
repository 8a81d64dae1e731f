// Stand-in for Syncfusion's PopupView (Syncfusion.XForms.PopupLayout): the part of a popup that is shown. Its content
// is made from ContentTemplate when the popup opens (first time only) and becomes its Content; the rest of its look is
// held as set.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView));
        public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(PopupView), true);
        public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(PopupView), true);
        public static readonly BindableProperty ShowCloseButtonProperty = BindableProperty.Create(nameof(ShowCloseButton), typeof(bool), typeof(PopupView), true);
        public static readonly BindableProperty AnimationModeProperty = BindableProperty.Create(nameof(AnimationMode), typeof(AnimationMode), typeof(PopupView), AnimationMode.Fade);
        public static readonly BindableProperty AutoSizeModeProperty = BindableProperty.Create(nameof(AutoSizeMode), typeof(AutoSizeMode), typeof(PopupView), AutoSizeMode.None);
        public static readonly BindableProperty AppearanceModeProperty = BindableProperty.Create(nameof(AppearanceMode), typeof(AppearanceMode), typeof(PopupView));
        public static readonly BindableProperty PopupStyleProperty = BindableProperty.Create(nameof(PopupStyle), typeof(PopupStyle), typeof(PopupView));

        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }

        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }

        public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }

        public AnimationMode AnimationMode { get => (AnimationMode)GetValue(AnimationModeProperty); set => SetValue(AnimationModeProperty, value); }

        public AutoSizeMode AutoSizeMode { get => (AutoSizeMode)GetValue(AutoSizeModeProperty); set => SetValue(AutoSizeModeProperty, value); }

        public AppearanceMode AppearanceMode { get => (AppearanceMode)GetValue(AppearanceModeProperty); set => SetValue(AppearanceModeProperty, value); }

        public PopupStyle PopupStyle { get => (PopupStyle)GetValue(PopupStyleProperty); set => SetValue(PopupStyleProperty, value); }

        internal void MakeContent()
        {
            if (Content == null && ContentTemplate?.CreateContent() is View content)
            {
                Content = content;
            }
        }
    }

    /// <summary>The border of a popup.</summary>
    public class PopupStyle : BindableObject
    {
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(PopupStyle), 0d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(PopupStyle), 0d);

        public double BorderThickness { get => (double)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }

        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public enum AnimationMode
    {
        Fade,
        SlideOnBottom,
    }

    public enum AutoSizeMode
    {
        None,
        Height,
    }

    public enum AppearanceMode
    {
        TwoButton,
    }
}
