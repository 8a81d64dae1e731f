// Stand-in for Xamarin.Forms' Shell: the app's frame of items (ShellItem > ShellSection/Tab > ShellContent, each
// with an optional route; a Tab or content put straight into the shell gets the levels above it made for it), the
// flyout (FlyoutIsPresented, its content made from FlyoutContentTemplate), and navigation: GoToAsync("//a/b?k=v")
// selects the item whose routes match (the section's stack back to its root), ".." pops, OnNavigating may cancel,
// the query sets the [QueryProperty] properties of the page (and of its binding context); Navigation pushes onto the
// current section's stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [ContentProperty(nameof(Items))]
    public class Shell : Page
    {
        public static readonly BindableProperty FlyoutIsPresentedProperty = BindableProperty.Create(nameof(FlyoutIsPresented), typeof(bool), typeof(Shell), false, BindingMode.TwoWay);
        public static readonly BindableProperty FlyoutBehaviorProperty = BindableProperty.CreateAttached(nameof(FlyoutBehavior), typeof(FlyoutBehavior), typeof(Shell), FlyoutBehavior.Flyout);
        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty TabBarIsVisibleProperty = BindableProperty.CreateAttached("TabBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty BackButtonBehaviorProperty = BindableProperty.CreateAttached("BackButtonBehavior", typeof(BackButtonBehavior), typeof(Shell), null,
            propertyChanged: (b, o, n) => { if (n is BackButtonBehavior behavior) BindableObject.SetInheritedBindingContext(behavior, b.BindingContext); });
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(Shell), null,
            propertyChanged: (b, o, n) => (b as Element)?.ReplaceChild((Element)o, (Element)n));
        public static new readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.CreateAttached("ForegroundColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty TitleColorProperty = BindableProperty.CreateAttached("TitleColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty FlyoutContentTemplateProperty = BindableProperty.Create(nameof(FlyoutContentTemplate), typeof(DataTemplate), typeof(Shell),
            propertyChanged: (b, o, n) => ((Shell)b).FlyoutContent = ((DataTemplate)n)?.CreateContent());
        public static readonly BindableProperty FlyoutContentProperty = BindableProperty.Create(nameof(FlyoutContent), typeof(object), typeof(Shell),
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild(o as Element, n as Element));
        public static readonly BindableProperty FlyoutHeaderProperty = BindableProperty.Create(nameof(FlyoutHeader), typeof(object), typeof(Shell),
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild(o as Element, n as Element));
        public static readonly BindableProperty FlyoutFooterProperty = BindableProperty.Create(nameof(FlyoutFooter), typeof(object), typeof(Shell),
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild(o as Element, n as Element));

        private ShellItem currentItem;

        public Shell()
        {
            Items = new ElementList<ShellItem>(item =>
            {
                AddLogicalChild(item);
                CurrentItem ??= item;
            }, item =>
            {
                RemoveLogicalChild(item);
                if (CurrentItem == item)
                {
                    CurrentItem = Items.FirstOrDefault();
                }
            });
        }

        public event EventHandler<ShellNavigatingEventArgs> Navigating;

        public event EventHandler<ShellNavigatedEventArgs> Navigated;

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellItem> Items { get; }

        public ShellItem CurrentItem
        {
            get => currentItem;
            // Setting the item here only stores it and raises the property change. No Navigated
            // event follows, as it does in Xamarin.Forms when the shell's current item changes.
            set
            {
                OnPropertyChanging();
                currentItem = value;
                OnPropertyChanged();
            }
        }

        public Page CurrentPage => CurrentItem?.CurrentItem?.Stack.NavigationStack.LastOrDefault();

        public ShellNavigationState CurrentState => new ShellNavigationState(CurrentLocation());

        public bool FlyoutIsPresented { get => (bool)GetValue(FlyoutIsPresentedProperty); set => SetValue(FlyoutIsPresentedProperty, value); }

        public FlyoutBehavior FlyoutBehavior { get => (FlyoutBehavior)GetValue(FlyoutBehaviorProperty); set => SetValue(FlyoutBehaviorProperty, value); }

        public DataTemplate FlyoutContentTemplate { get => (DataTemplate)GetValue(FlyoutContentTemplateProperty); set => SetValue(FlyoutContentTemplateProperty, value); }

        public object FlyoutContent { get => GetValue(FlyoutContentProperty); set => SetValue(FlyoutContentProperty, value); }

        public object FlyoutHeader { get => GetValue(FlyoutHeaderProperty); set => SetValue(FlyoutHeaderProperty, value); }

        public object FlyoutFooter { get => GetValue(FlyoutFooterProperty); set => SetValue(FlyoutFooterProperty, value); }

        /// <summary>
        /// FlyoutIcon and the other flyout settings below are plain properties here, while
        /// Xamarin.Forms makes them bindable, so a binding cannot target them.
        /// </summary>
        public ImageSource FlyoutIcon { get; set; }

        public Aspect FlyoutBackgroundImageAspect { get; set; }

        public ImageSource FlyoutBackgroundImage { get; set; }

        public Color FlyoutBackgroundColor { get; set; }

        public FlyoutHeaderBehavior FlyoutHeaderBehavior { get; set; }

        public ScrollMode FlyoutVerticalScrollMode { get; set; }

        internal override Page ShownChild => CurrentPage;

        public static bool GetNavBarIsVisible(BindableObject obj) => (bool)obj.GetValue(NavBarIsVisibleProperty);

        public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);

        public static bool GetTabBarIsVisible(BindableObject obj) => (bool)obj.GetValue(TabBarIsVisibleProperty);

        public static void SetTabBarIsVisible(BindableObject obj, bool value) => obj.SetValue(TabBarIsVisibleProperty, value);

        public static FlyoutBehavior GetFlyoutBehavior(BindableObject obj) => (FlyoutBehavior)obj.GetValue(FlyoutBehaviorProperty);

        public static void SetFlyoutBehavior(BindableObject obj, FlyoutBehavior value) => obj.SetValue(FlyoutBehaviorProperty, value);

        public static BackButtonBehavior GetBackButtonBehavior(BindableObject obj) => (BackButtonBehavior)obj.GetValue(BackButtonBehaviorProperty);

        public static void SetBackButtonBehavior(BindableObject obj, BackButtonBehavior behavior) => obj.SetValue(BackButtonBehaviorProperty, behavior);

        public static View GetTitleView(BindableObject obj) => (View)obj.GetValue(TitleViewProperty);

        public static void SetTitleView(BindableObject obj, View value) => obj.SetValue(TitleViewProperty, value);

        public static Color GetBackgroundColor(BindableObject obj) => (Color)obj.GetValue(BackgroundColorProperty);

        public static void SetBackgroundColor(BindableObject obj, Color value) => obj.SetValue(BackgroundColorProperty, value);

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true);

        public async Task GoToAsync(ShellNavigationState state, bool animate)
        {
            var location = state.Location.OriginalString;
            var query = location.Contains('?') ? location.Substring(location.IndexOf('?') + 1) : string.Empty;
            var path = location.Contains('?') ? location.Substring(0, location.IndexOf('?')) : location;
            // The source is always ShellItemChanged here, whatever the route. Xamarin.Forms
            // reports Push, Pop and the like by what the navigation does.
            var args = new ShellNavigatingEventArgs(CurrentState, new ShellNavigationState(path), ShellNavigationSource.ShellItemChanged, true);
            OnNavigating(args);
            Navigating?.Invoke(this, args);
            if (args.Cancelled)
            {
                return;
            }
            var previous = CurrentState;
            var shownBefore = HasAppeared ? Application.Current?.VisiblePage ?? CurrentPage : null;
            Page target;
            if (path.StartsWith("//"))
            {
                target = SelectRoute(path.Trim('/').Split('/'));
            }
            else if (path.Trim('/') == "..")
            {
                await CurrentItem.CurrentItem.Stack.PopAsync(animate);
                target = CurrentPage;
            }
            else
            {
                target = Routing.Create(path.Trim('/'));
                await CurrentItem.CurrentItem.Stack.PushAsync(target, animate);
            }
            ApplyQuery(target, query);
            if (HasAppeared && shownBefore != Application.Current?.VisiblePage)
            {
                shownBefore?.SendDisappearing();
                Application.Current?.VisiblePage?.SendAppearing();
            }
            target?.SendNavigatedTo(shownBefore);
            var navigated = new ShellNavigatedEventArgs(previous, CurrentState, args.Source);
            OnNavigated(navigated);
            Navigated?.Invoke(this, navigated);
        }

        protected virtual void OnNavigating(ShellNavigatingEventArgs args)
        {
        }

        protected virtual void OnNavigated(ShellNavigatedEventArgs args)
        {
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
            {
                return true;
            }
            var stack = CurrentItem?.CurrentItem?.Stack;
            if (stack?.NavigationStack.Count > 1)
            {
                _ = stack.PopAsync();
                return true;
            }
            return false;
        }

        private Page SelectRoute(string[] segments)
        {
            foreach (var item in Items)
            {
                foreach (var section in item.Items)
                {
                    foreach (var content in section.Items)
                    {
                        var routes = new[] { item.Route, section.Route, content.Route }.Where(r => !string.IsNullOrEmpty(r)).ToArray();
                        if (segments.Length <= routes.Length && segments.SequenceEqual(routes.Take(segments.Length)))
                        {
                            CurrentItem = item;
                            item.CurrentItem = section;
                            section.CurrentItem = content;
                            section.Stack.PopToRootSilently();
                            return section.Stack.NavigationStack.FirstOrDefault();
                        }
                    }
                }
            }
            throw new ArgumentException($"unable to figure out route for: //{string.Join("/", segments)}", "uri");
        }

        private string CurrentLocation()
        {
            var section = CurrentItem?.CurrentItem;
            var routes = new[] { CurrentItem?.Route, section?.Route, section?.CurrentItem?.Route }
                .Concat(section?.Stack.NavigationStack.Skip(1).Select(p => Routing.GetRoute(p)) ?? Enumerable.Empty<string>())
                .Where(r => !string.IsNullOrEmpty(r));
            return "//" + string.Join("/", routes);
        }

        /// <summary>Sets the page's [QueryProperty] properties (and its binding context's) from the query's values.</summary>
        private static void ApplyQuery(Page page, string query)
        {
            if (page == null || string.IsNullOrEmpty(query))
            {
                return;
            }
            var values = query.Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty);
            // Only [QueryProperty] is honoured. A page or binding context that implements
            // IQueryAttributable gets no call here, while Xamarin.Forms passes it the query's
            // values.
            foreach (var receiver in new[] { page, page.BindingContext }.Where(r => r != null).Distinct())
            {
                foreach (var attribute in receiver.GetType().GetCustomAttributes<QueryPropertyAttribute>(true))
                {
                    if (values.TryGetValue(attribute.QueryId, out var value))
                    {
                        var property = receiver.GetType().GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        property?.SetValue(receiver, TypeConversion.Convert(value, property.PropertyType));
                    }
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class QueryPropertyAttribute : Attribute
    {
        public QueryPropertyAttribute(string name, string queryId)
        {
            Name = name;
            QueryId = queryId;
        }

        public string Name { get; }

        public string QueryId { get; }
    }

    /// <summary>
    /// Title and the icons are plain properties here, while Xamarin.Forms makes them bindable, so a
    /// binding cannot target them and setting one raises no property change.
    /// </summary>
    public class BaseShellItem : Element
    {
        public string Title { get; set; }

        /// <summary>
        /// Route is not tied to Routing.RouteProperty here, so Routing.SetRoute on a shell item
        /// leaves it unchanged. In Xamarin.Forms, Route reads and writes that attached property.
        /// </summary>
        public string Route { get; set; }

        public ImageSource Icon { get; set; }

        public ImageSource FlyoutIcon { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool IsVisible { get; set; } = true;
    }

    [ContentProperty(nameof(Items))]
    public class ShellItem : BaseShellItem
    {
        private ShellSection currentItem;

        public ShellItem()
        {
            Items = new ElementList<ShellSection>(section =>
            {
                AddLogicalChild(section);
                CurrentItem ??= section;
            }, RemoveLogicalChild);
        }

        public IList<ShellSection> Items { get; }

        public ShellSection CurrentItem
        {
            get => currentItem;
            set
            {
                OnPropertyChanging();
                currentItem = value;
                OnPropertyChanged();
            }
        }

        public static implicit operator ShellItem(ShellSection section)
        {
            var item = new ShellItem();
            item.Items.Add(section);
            return item;
        }

        public static implicit operator ShellItem(ShellContent content) => (ShellSection)content;

        public static implicit operator ShellItem(TemplatedPage page) => (ShellContent)page;
    }

    public class FlyoutItem : ShellItem
    {
    }

    public class TabBar : ShellItem
    {
    }

    [ContentProperty(nameof(Items))]
    public class ShellSection : BaseShellItem
    {
        private ShellContent currentItem;

        public ShellSection()
        {
            Stack = new PageStack(this, true);
            Items = new ElementList<ShellContent>(content =>
            {
                AddLogicalChild(content);
                CurrentItem ??= content;
            }, RemoveLogicalChild);
        }

        public IList<ShellContent> Items { get; }

        public ShellContent CurrentItem
        {
            get => currentItem;
            set
            {
                OnPropertyChanging();
                currentItem = value;
                if (value != null)
                {
                    Stack.SetRoot(value.Page);
                }
                OnPropertyChanged();
            }
        }

        internal PageStack Stack { get; }

        internal bool IsShown => Parent is ShellItem item && item.CurrentItem == this && item.Parent is Shell shell && shell.CurrentItem == item && shell.HasAppeared;

        public static implicit operator ShellSection(ShellContent content)
        {
            var section = new ShellSection();
            section.Items.Add(content);
            return section;
        }

        public static implicit operator ShellSection(TemplatedPage page) => (ShellContent)page;
    }

    public class Tab : ShellSection
    {
    }

    [ContentProperty(nameof(Content))]
    public class ShellContent : BaseShellItem
    {
        private Page page;

        public object Content { get; set; }

        public DataTemplate ContentTemplate { get; set; }

        /// <summary>The content's page: Content when it is one, else made once from ContentTemplate.</summary>
        internal Page Page => page ??= Content as Page ?? (Page)ContentTemplate?.CreateContent();

        public static implicit operator ShellContent(TemplatedPage page) => new ShellContent { Content = page };
    }

    /// <summary>A page that can stand in a shell by itself (ContentPage's base in Xamarin.Forms).</summary>
    public class TemplatedPage : Page
    {
    }

    public class BackButtonBehavior : BindableObject
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(BackButtonBehavior));
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(BackButtonBehavior), true);
        public static readonly BindableProperty IconOverrideProperty = BindableProperty.Create(nameof(IconOverride), typeof(ImageSource), typeof(BackButtonBehavior));
        public static readonly BindableProperty TextOverrideProperty = BindableProperty.Create(nameof(TextOverride), typeof(string), typeof(BackButtonBehavior));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public object CommandParameter { get; set; }

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public ImageSource IconOverride { get => (ImageSource)GetValue(IconOverrideProperty); set => SetValue(IconOverrideProperty, value); }

        public string TextOverride { get => (string)GetValue(TextOverrideProperty); set => SetValue(TextOverrideProperty, value); }
    }

    public sealed class ShellNavigationState
    {
        public ShellNavigationState(string location) : this(new Uri(location, UriKind.RelativeOrAbsolute))
        {
        }

        public ShellNavigationState(Uri location)
        {
            Location = location;
        }

        public Uri Location { get; }

        public static implicit operator ShellNavigationState(string location) => new ShellNavigationState(location);

        public static implicit operator ShellNavigationState(Uri location) => new ShellNavigationState(location);
    }

    public enum ShellNavigationSource { Unknown, Push, Pop, PopToRoot, Insert, Remove, ShellItemChanged, ShellSectionChanged, ShellContentChanged }

    public class ShellNavigatingEventArgs : EventArgs
    {
        public ShellNavigatingEventArgs(ShellNavigationState current, ShellNavigationState target, ShellNavigationSource source, bool canCancel)
        {
            Current = current;
            Target = target;
            Source = source;
            CanCancel = canCancel;
        }

        public ShellNavigationState Current { get; }

        public ShellNavigationState Target { get; }

        public ShellNavigationSource Source { get; }

        public bool CanCancel { get; }

        public bool Cancelled { get; private set; }

        public bool Cancel()
        {
            Cancelled = CanCancel;
            return Cancelled;
        }
    }

    public class ShellNavigatedEventArgs : EventArgs
    {
        public ShellNavigatedEventArgs(ShellNavigationState previous, ShellNavigationState current, ShellNavigationSource source)
        {
            Previous = previous;
            Current = current;
            Source = source;
        }

        public ShellNavigationState Previous { get; }

        public ShellNavigationState Current { get; }

        public ShellNavigationSource Source { get; }
    }

    /// <summary>Pages named by a route, for relative shell navigation ("details?id=1").</summary>
    public static class Routing
    {
        public static readonly BindableProperty RouteProperty = BindableProperty.CreateAttached("Route", typeof(string), typeof(Routing), null);

        private static readonly Dictionary<string, Type> routes = new Dictionary<string, Type>();

        /// <summary>
        /// A route already present is replaced here by any type. Xamarin.Forms throws for an empty
        /// route and for a route already registered to a different page type.
        /// </summary>
        public static void RegisterRoute(string route, Type type) => routes[route] = type;

        public static string GetRoute(BindableObject obj) => (string)obj.GetValue(RouteProperty);

        public static void SetRoute(BindableObject obj, string value) => obj.SetValue(RouteProperty, value);

        internal static Page Create(string route)
        {
            if (!routes.TryGetValue(route, out var type))
            {
                throw new ArgumentException($"unable to figure out route for: {route}", "uri");
            }
            var page = (Page)Activator.CreateInstance(type);
            SetRoute(page, route);
            return page;
        }
    }
}
