// Stand-in for Syncfusion's list view (Syncfusion.ListView.XForms.SfListView): one view per item of its ItemsSource,
// made from its ItemTemplate (SelectedItemTemplate for the selected item) and bound to the item, as its children.
// Tap(item) is what a user's tap on an item does: ItemTapped, then the item is selected unless SelectionMode is None.
// Nothing is drawn, laid out or scrolled.
using System;
using System.Collections;
using Syncfusion.XForms;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
            propertyChanged: (b, o, n) => ((SfListView)b).items.Show((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView),
            propertyChanged: (b, o, n) => ((SfListView)b).items.Refill());
        public static readonly BindableProperty SelectedItemTemplateProperty = BindableProperty.Create(nameof(SelectedItemTemplate), typeof(DataTemplate), typeof(SfListView),
            propertyChanged: (b, o, n) => ((SfListView)b).items.Refill());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView),
            propertyChanged: (b, o, n) => ((SfListView)b).items.Refill());
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);
        /// <summary>
        /// SelectionGesture is stored but never read: Tap below selects on every tap, whereas the
        /// library selects only on the gesture set here.
        /// </summary>
        public static readonly BindableProperty SelectionGestureProperty = BindableProperty.Create(nameof(SelectionGesture), typeof(TouchGesture), typeof(SfListView), TouchGesture.Tap);
        public static readonly BindableProperty LayoutManagerProperty = BindableProperty.Create(nameof(LayoutManager), typeof(LayoutBase), typeof(SfListView));
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 48d);
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);
        public static readonly BindableProperty IsStickyHeaderProperty = BindableProperty.Create(nameof(IsStickyHeader), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty IsScrollingEnabledProperty = BindableProperty.Create(nameof(IsScrollingEnabled), typeof(bool), typeof(SfListView), true);
        public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(nameof(IsScrollBarVisible), typeof(bool), typeof(SfListView), true);
        public static readonly BindableProperty FocusBorderThicknessProperty = BindableProperty.Create(nameof(FocusBorderThickness), typeof(Thickness), typeof(SfListView), default(Thickness));

        private readonly ItemViews items;

        public SfListView()
        {
            items = new ItemViews(this, item => SelectedItemTemplate != null && item != null && Equals(item, SelectedItem) ? SelectedItemTemplate : ItemTemplate);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        public TouchGesture SelectionGesture { get => (TouchGesture)GetValue(SelectionGestureProperty); set => SetValue(SelectionGestureProperty, value); }

        public LayoutBase LayoutManager { get => (LayoutBase)GetValue(LayoutManagerProperty); set => SetValue(LayoutManagerProperty, value); }

        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }

        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }

        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }

        public bool IsStickyHeader { get => (bool)GetValue(IsStickyHeaderProperty); set => SetValue(IsStickyHeaderProperty, value); }

        public bool IsScrollingEnabled { get => (bool)GetValue(IsScrollingEnabledProperty); set => SetValue(IsScrollingEnabledProperty, value); }

        public bool IsScrollBarVisible { get => (bool)GetValue(IsScrollBarVisibleProperty); set => SetValue(IsScrollBarVisibleProperty, value); }

        public Thickness FocusBorderThickness { get => (Thickness)GetValue(FocusBorderThicknessProperty); set => SetValue(FocusBorderThicknessProperty, value); }

        /// <summary>A user's tap on one of the items.</summary>
        public void Tap(object item)
        {
            if (!IsEnabled)
            {
                return;
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
            // Only ItemTapped and the SelectedItem change follow a tap here; the library also
            // raises its selection-changing and selection-changed events, which this stub lacks.
            if (SelectionMode != SelectionMode.None)
            {
                SelectedItem = item;
            }
        }
    }

    /// <summary>
    /// Carries only ItemData, where the library's tap arguments also give the tap position and the
    /// item's type.
    /// </summary>
    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    /// <summary>How the items are laid out.</summary>
    public abstract class LayoutBase : BindableObject
    {
    }

    public class GridLayout : LayoutBase
    {
        public static readonly BindableProperty SpanCountProperty = BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 2);

        public int SpanCount { get => (int)GetValue(SpanCountProperty); set => SetValue(SpanCountProperty, value); }
    }

    /// <summary>
    /// The library's SelectionMode also has SingleDeselect and Multiple, and its AutoFitMode and
    /// TouchGesture have further members; only those listed here exist in this stub.
    /// </summary>
    public enum SelectionMode
    {
        Single,
        None,
    }

    public enum TouchGesture
    {
        Tap,
    }

    public enum AutoFitMode
    {
        None,
        DynamicHeight,
    }
}
