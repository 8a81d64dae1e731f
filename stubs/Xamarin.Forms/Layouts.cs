// Stand-in for Xamarin.Forms' layouts: views that hold other views as their children (parent, binding context) and
// keep where each goes (a grid's rows and columns, a relative layout's constraints, a stack's orientation), without
// measuring or placing anything. ContentView, Frame and ScrollView hold one view, their Content.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }

        public IReadOnlyList<Element> Children => LogicalChildren;

        /// <summary>Puts the child last, on top of the others.</summary>
        public void RaiseChild(View view) => MoveLogicalChild(view, int.MaxValue);

        public void LowerChild(View view) => MoveLogicalChild(view, 0);
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout()
        {
            Children = new ElementList<T>(this);
        }

        public new IList<T> Children { get; protected set; }
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView),
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild((Element)o, (Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

        public Frame()
        {
            Padding = new Thickness(20);
        }

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView),
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild((Element)o, (Element)n));
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

        public event EventHandler<ScrolledEventArgs> Scrolled;

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }

        public double ScrollX { get; private set; }

        public double ScrollY { get; private set; }

        /// <summary>
        /// The animated flag is ignored here: the position is set to x and y as given and Scrolled
        /// is raised before the completed task returns. In Xamarin.Forms the platform view does the
        /// scrolling and the task completes when it ends.
        /// </summary>
        public System.Threading.Tasks.Task ScrollToAsync(double x, double y, bool animated)
        {
            ScrollX = x;
            ScrollY = y;
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public double ScrollX { get; }

        public double ScrollY { get; }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public class Grid : Layout<View>
    {
        /// <summary>
        /// These take any int here; in Xamarin.Forms the row and column must be at least 0 and the
        /// spans at least 1, and a bad value throws.
        /// </summary>
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);

        private RowDefinitionCollection rowDefinitions;
        private ColumnDefinitionCollection columnDefinitions;

        public Grid()
        {
            Children = new GridChildren(this);
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public new IGridList<View> Children { get => (IGridList<View>)base.Children; private set => base.Children = value; }

        public RowDefinitionCollection RowDefinitions
        {
            get => rowDefinitions;
            set
            {
                rowDefinitions = value ?? new RowDefinitionCollection();
                rowDefinitions.Owner = this;
            }
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get => columnDefinitions;
            set
            {
                columnDefinitions = value ?? new ColumnDefinitionCollection();
                columnDefinitions.Owner = this;
            }
        }

        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }

        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);

        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);

        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);

        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var definition in RowDefinitions.Cast<BindableObject>().Concat(ColumnDefinitions))
            {
                SetInheritedBindingContext(definition, BindingContext);
            }
        }

        private sealed class GridChildren : ElementList<View>, IGridList<View>
        {
            public GridChildren(Grid grid) : base(grid)
            {
            }

            /// <summary>
            /// A negative left or top is stored as given here; Xamarin.Forms throws
            /// ArgumentOutOfRangeException for either.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }

            /// <summary>
            /// Here a right not past left, or a bottom not past top, gives a span of 1, so Add(v,
            /// 2, 2, 0, 1) spans one column; Xamarin.Forms throws ArgumentOutOfRangeException for
            /// that and for a negative left or top.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                SetRow(view, top);
                SetColumnSpan(view, Math.Max(1, right - left));
                SetRowSpan(view, Math.Max(1, bottom - top));
                Add(view);
            }
        }
    }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);

        void Add(View view, int left, int right, int top, int bottom);
    }

    public abstract class DefinitionCollection<T> : System.Collections.ObjectModel.Collection<T> where T : BindableObject
    {
        internal Grid Owner { get; set; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (Owner != null)
            {
                BindableObject.SetInheritedBindingContext(item, Owner.BindingContext);
            }
        }
    }

    [TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
    }

    [TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public RowDefinition()
        {
        }

        public RowDefinition(GridLength height)
        {
            Height = height;
        }

        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public ColumnDefinition()
        {
        }

        public ColumnDefinition(GridLength width)
        {
            Width = width;
        }

        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var rows = new RowDefinitionCollection();
            foreach (var part in value.Split(','))
            {
                rows.Add(new RowDefinition((GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(part)));
            }
            return rows;
        }
    }

    public sealed class ColumnDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var columns = new ColumnDefinitionCollection();
            foreach (var part in value.Split(','))
            {
                columns.Add(new ColumnDefinition((GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(part)));
            }
            return columns;
        }
    }
}
