// Stand-in for Xamarin.Forms' templates and the views built from them: a DataTemplate makes its content anew each
// time (from a type, a function, or its XAML, each time with its own name scope); ListView and CollectionView make one
// cell or view per item of their ItemsSource, whose binding context is the item, again when the items change. A host
// or test plays the user with NotifyRowTapped (a list's row), SelectedItem (a collection's item) and
// TapGestureRecognizer.SendTapped (a tapped view).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Type type)
        {
            LoadTemplate = () => Activator.CreateInstance(type);
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            LoadTemplate = loadTemplate;
        }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent() => LoadTemplate?.Invoke();

        /// <summary>
        /// A selector that returns another selector is resolved again here, while Xamarin.Forms
        /// throws NotSupportedException when a DataTemplateSelector returns a DataTemplateSelector.
        /// </summary>
        internal DataTemplate For(object item, BindableObject container)
            => this is DataTemplateSelector selector ? selector.SelectTemplate(item, container)?.For(item, container) : this;
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        public event EventHandler Tapped;

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public double Height { get; set; } = -1;

        internal void SendTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        private View view;

        public View View
        {
            get => view;
            set
            {
                ReplaceChild(view, value);
                view = value;
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    /// <summary>The elements made from a template for the items of a source, kept as children of their owner.</summary>
    internal sealed class TemplatedItems
    {
        private readonly Element owner;
        private readonly Func<object, DataTemplate, Element> make;
        private INotifyCollectionChanged followed;

        public TemplatedItems(Element owner, Func<object, DataTemplate, Element> make)
        {
            this.owner = owner;
            this.make = make;
        }

        public List<(object Item, Element Element)> Made { get; } = new List<(object, Element)>();

        public void Rebuild(IEnumerable source, DataTemplate template, DataTemplate groupTemplate = null, bool grouped = false)
        {
            if (followed != null)
            {
                followed.CollectionChanged -= Changed;
            }
            followed = source as INotifyCollectionChanged;
            if (followed != null)
            {
                followed.CollectionChanged += Changed;
            }
            void Changed(object sender, NotifyCollectionChangedEventArgs e) => Rebuild(source, template, groupTemplate, grouped);
            foreach (var (_, element) in Made)
            {
                owner.RemoveLogicalChild(element);
            }
            Made.Clear();
            foreach (var item in source?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                if (grouped)
                {
                    Add(item, groupTemplate);
                    foreach (var member in (item as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        Add(member, template);
                    }
                }
                else
                {
                    Add(item, template);
                }
            }
        }

        private void Add(object item, DataTemplate template)
        {
            var element = make(item, template?.For(item, owner));
            if (element == null)
            {
                return;
            }
            element.BindingContext = item;
            owner.AddLogicalChild(element);
            Made.Add((item, element));
        }
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView),
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView),
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).IndexOf(n))));
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);

        private readonly TemplatedItems cells;

        public ListView() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public ListView(ListViewCachingStrategy cachingStrategy)
        {
            CachingStrategy = cachingStrategy;
            cells = new TemplatedItems(this, Cell);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        /// <summary>
        /// This is a plain property in this stub, unlike Xamarin.Forms, where it is bindable. So it
        /// takes no binding, and setting it does not rebuild the rows until ItemsSource,
        /// ItemTemplate or IsGroupingEnabled changes.
        /// </summary>
        public DataTemplate GroupHeaderTemplate { get; set; }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }

        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }

        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }

        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }

        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;

        public ListViewCachingStrategy CachingStrategy { get; }

        public bool IsPullToRefreshEnabled { get; set; }

        public ICommand RefreshCommand { get; set; }

        public object Header { get; set; }

        public object Footer { get; set; }

        /// <summary>
        /// This does nothing in this stub, unlike Xamarin.Forms, which asks the platform's list to
        /// scroll to the item.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        /// <summary>The user taps the row of the item at the index (an item row: grouping headers are not counted).</summary>
        public void NotifyRowTapped(int index)
        {
            var rows = cells.Made.Where(m => !IsGroupingEnabled || !(m.Item is IEnumerable) || m.Item is string).ToList();
            var (item, element) = rows[index];
            if (SelectionMode != ListViewSelectionMode.None)
            {
                SelectedItem = item;
            }
            (element as Cell)?.SendTapped();
            // The group passed here is always null, even with grouping on, unlike Xamarin.Forms,
            // which passes the tapped item's group.
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        private int IndexOf(object item) => cells.Made.FindIndex(m => Equals(m.Item, item));

        private void Rebuild() => cells.Rebuild(ItemsSource, ItemTemplate, GroupHeaderTemplate, IsGroupingEnabled);

        private static Element Cell(object item, DataTemplate template)
        {
            if (template == null)
            {
                return new TextCell { Text = item?.ToString() };
            }
            var content = template.CreateContent();
            return content as Cell ?? new ViewCell { View = (View)content };
        }
    }

    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public class CollectionView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CollectionView),
            propertyChanged: (b, o, n) => ((CollectionView)b).Rebuild());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CollectionView),
            propertyChanged: (b, o, n) => ((CollectionView)b).Rebuild());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CollectionView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CollectionView)b).Selected(o, n));
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(CollectionView));

        private readonly TemplatedItems views;

        public CollectionView()
        {
            views = new TemplatedItems(this, (item, template) => template == null ? new Label { Text = item?.ToString() } : (Element)template.CreateContent());
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }

        public SelectionMode SelectionMode { get; set; }

        public object EmptyView { get; set; }

        private void Rebuild() => views.Rebuild(ItemsSource, ItemTemplate);

        private void Selected(object old, object item)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item }));
            if (SelectionChangedCommand?.CanExecute(item) == true)
            {
                SelectionChangedCommand.Execute(item);
            }
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }

        public object Item { get; }

        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
        {
            SelectedItem = selectedItem;
            SelectedItemIndex = selectedItemIndex;
        }

        public object SelectedItem { get; }

        public int SelectedItemIndex { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection;
            CurrentSelection = currentSelection;
        }

        public IReadOnlyList<object> PreviousSelection { get; }

        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public event EventHandler Tapped;

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

        /// <summary>The user taps the view the recognizer is on: the handlers get that view as their sender.</summary>
        public void SendTapped(View sender)
        {
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }
}
