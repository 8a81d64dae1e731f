// Stand-in for Syncfusion's expander (Syncfusion.XForms.Expander.SfExpander): a header view over a content view, both
// its children, and whether it is expanded (IsExpanded, which the app turns over). Nothing is drawn or animated.
using Xamarin.Forms;

namespace Syncfusion.XForms.Expander
{
    public class SfExpander : Layout<View>
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(SfExpander),
            propertyChanged: (b, o, n) => ItemViews.Replace((SfExpander)b, (View)o, (View)n));
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfExpander),
            propertyChanged: (b, o, n) => ItemViews.Replace((SfExpander)b, (View)o, (View)n));
        /// <summary>
        /// IsExpanded only stores the flag here: the content stays a child whether it is true or
        /// false, and no expanding or collapsing events are raised, unlike Syncfusion's expander,
        /// which shows its content only while expanded.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(SfExpander), false);
        public static readonly BindableProperty HeaderIconPositionProperty = BindableProperty.Create(nameof(HeaderIconPosition), typeof(IconPosition), typeof(SfExpander), IconPosition.Start);
        public static readonly BindableProperty HeaderBackgroundColorProperty = BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(SfExpander), Color.Default);
        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(SfExpander), Color.Default);
        public static readonly BindableProperty AnimationEasingProperty = BindableProperty.Create(nameof(AnimationEasing), typeof(AnimationEasing), typeof(SfExpander), AnimationEasing.SinInOut);
        public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(nameof(AnimationDuration), typeof(double), typeof(SfExpander), 150d);

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

        public IconPosition HeaderIconPosition { get => (IconPosition)GetValue(HeaderIconPositionProperty); set => SetValue(HeaderIconPositionProperty, value); }

        public Color HeaderBackgroundColor { get => (Color)GetValue(HeaderBackgroundColorProperty); set => SetValue(HeaderBackgroundColorProperty, value); }

        public Color IconColor { get => (Color)GetValue(IconColorProperty); set => SetValue(IconColorProperty, value); }

        public AnimationEasing AnimationEasing { get => (AnimationEasing)GetValue(AnimationEasingProperty); set => SetValue(AnimationEasingProperty, value); }

        public double AnimationDuration { get => (double)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }
    }

    public enum IconPosition
    {
        Start,
    }

    public enum AnimationEasing
    {
        SinInOut,
    }
}
