// Stand-in for Syncfusion's carousel (Syncfusion.SfCarousel.XForms.SfCarousel): one view per item of its ItemsSource,
// made from its ItemTemplate and bound to the item, as its children, and the index of the item in front
// (SelectedIndex). Nothing is drawn, laid out or animated.
using System.Collections;
using Syncfusion.XForms;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    public class SfCarousel : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel),
            propertyChanged: (b, o, n) => ((SfCarousel)b).items.Show((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfCarousel),
            propertyChanged: (b, o, n) => ((SfCarousel)b).items.Refill());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfCarousel), 0);
        public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(SfCarousel), 0d);
        public static readonly BindableProperty ItemWidthProperty = BindableProperty.Create(nameof(ItemWidth), typeof(double), typeof(SfCarousel), 0d);
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(double), typeof(SfCarousel), 0d);
        public static readonly BindableProperty SelectedItemOffsetProperty = BindableProperty.Create(nameof(SelectedItemOffset), typeof(double), typeof(SfCarousel), 0d);
        public static readonly BindableProperty ScaleOffsetProperty = BindableProperty.Create(nameof(ScaleOffset), typeof(double), typeof(SfCarousel), 1d);
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(double), typeof(SfCarousel), 0d);
        public static readonly BindableProperty RotationAngleProperty = BindableProperty.Create(nameof(RotationAngle), typeof(double), typeof(SfCarousel), 0d);
        public static readonly BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(int), typeof(SfCarousel), 0);
        public static readonly BindableProperty ViewModeProperty = BindableProperty.Create(nameof(ViewMode), typeof(ViewMode), typeof(SfCarousel), ViewMode.Default);

        private readonly ItemViews items;

        public SfCarousel()
        {
            items = new ItemViews(this, item => ItemTemplate);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }

        public double ItemWidth { get => (double)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }

        public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }

        public double SelectedItemOffset { get => (double)GetValue(SelectedItemOffsetProperty); set => SetValue(SelectedItemOffsetProperty, value); }

        public double ScaleOffset { get => (double)GetValue(ScaleOffsetProperty); set => SetValue(ScaleOffsetProperty, value); }

        public double Offset { get => (double)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }

        public double RotationAngle { get => (double)GetValue(RotationAngleProperty); set => SetValue(RotationAngleProperty, value); }

        public int Duration { get => (int)GetValue(DurationProperty); set => SetValue(DurationProperty, value); }

        public ViewMode ViewMode { get => (ViewMode)GetValue(ViewModeProperty); set => SetValue(ViewModeProperty, value); }
    }

    public enum ViewMode
    {
        Default,
        Linear,
    }
}
