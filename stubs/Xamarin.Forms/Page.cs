// Stand-in for Xamarin.Forms' pages and navigation: a page appears (OnAppearing) when it becomes the one shown and
// disappears when another takes its place; its Navigation is the stack it is on (a NavigationPage's, a shell
// section's) with the app's one modal stack. Alerts are kept in Page.Alerts and answered by Page.AnswerAlert, which a
// host or test sets (by default the user accepts).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>An alert a page showed, and the user's answer.</summary>
    public sealed class Alert
    {
        public Page Page { get; internal set; }

        public string Title { get; internal set; }

        public string Message { get; internal set; }

        public string Accept { get; internal set; }

        public string Cancel { get; internal set; }

        public IReadOnlyList<string> Buttons { get; internal set; } = new string[0];

        public bool Accepted { get; internal set; }

        public string Chosen { get; internal set; }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page));
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page));

        private PageStack alone;

        public event EventHandler Appearing;

        public event EventHandler Disappearing;

        /// <summary>The alerts shown so far, oldest first.</summary>
        public static IList<Alert> Alerts { get; } = new List<Alert>();

        /// <summary>How the user answers an alert: true accepts; for an action sheet, Chosen names the button. Accepts by default.</summary>
        public static Func<Alert, bool> AnswerAlert { get; set; } = alert => true;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }

        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }

        public INavigation Navigation => StackOf(this) ?? (alone ??= new PageStack(this, false));

        internal bool HasAppeared { get; private set; }

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var alert = new Alert { Page = this, Title = title, Message = message, Accept = accept, Cancel = cancel };
            Alerts.Add(alert);
            alert.Accepted = AnswerAlert(alert) && accept != null;
            return Task.FromResult(alert.Accepted);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var alert = new Alert { Page = this, Title = title, Cancel = cancel, Accept = destruction, Buttons = buttons };
            Alerts.Add(alert);
            alert.Accepted = AnswerAlert(alert);
            alert.Chosen ??= alert.Accepted ? destruction ?? buttons.FirstOrDefault() : cancel;
            return Task.FromResult(alert.Chosen);
        }

        /// <summary>The page is now shown (its current child too, for pages that hold pages).</summary>
        public void SendAppearing()
        {
            if (HasAppeared)
            {
                return;
            }
            HasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            ShownChild?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!HasAppeared)
            {
                return;
            }
            HasAppeared = false;
            ShownChild?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The user presses the back button; true when the page (or the app's navigation) handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        internal void SendNavigatedTo(Page previousPage) => OnNavigatedTo(new NavigatedToEventArgs(previousPage));

        /// <summary>The page the user sees of this one (the current page of a page that holds pages).</summary>
        internal Page Shown => ShownChild?.Shown ?? this;

        internal virtual Page ShownChild => null;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Always false here. In Xamarin.Forms, a page whose parent is the Application and that is
        /// not its MainPage pops itself off the modal stack on back and returns true. A page pushed
        /// by PushModalAsync in this stub is such a page.
        /// </summary>
        protected virtual bool OnBackButtonPressed() => false;

        protected virtual void OnNavigatedTo(NavigatedToEventArgs args)
        {
        }

        /// <summary>The stack the page is on: that of the nearest NavigationPage or shell section above it.</summary>
        internal static PageStack StackOf(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                switch (current)
                {
                    case NavigationPage navigationPage: return navigationPage.Stack;
                    case ShellSection section: return section.Stack;
                    case Shell shell: return shell.CurrentItem?.CurrentItem?.Stack;
                }
            }
            return null;
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild((Element)o, (Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigatedToEventArgs : EventArgs
    {
        internal NavigatedToEventArgs(Page previousPage)
        {
            PreviousPage = previousPage;
        }

        internal Page PreviousPage { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) => (b as Element)?.ReplaceChild((Element)o, (Element)n));
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        public NavigationPage()
        {
            Stack = new PageStack(this, true);
        }

        public NavigationPage(Page root) : this()
        {
            Stack.SetRoot(root);
        }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }

        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        public Page CurrentPage => Stack.NavigationStack.LastOrDefault();

        public Page RootPage => Stack.NavigationStack.FirstOrDefault();

        internal PageStack Stack { get; }

        internal override Page ShownChild => CurrentPage;

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public static bool GetHasBackButton(BindableObject page) => (bool)page.GetValue(HasBackButtonProperty);

        public static void SetHasBackButton(BindableObject page, bool value) => page.SetValue(HasBackButtonProperty, value);

        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);

        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

        public static View GetTitleView(BindableObject page) => (View)page.GetValue(TitleViewProperty);

        public static void SetTitleView(BindableObject page, View value) => page.SetValue(TitleViewProperty, value);

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
            {
                return true;
            }
            if (Stack.NavigationStack.Count > 1)
            {
                _ = Stack.PopAsync();
                return true;
            }
            return false;
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }

        IReadOnlyList<Page> ModalStack { get; }

        Task PushAsync(Page page);

        Task PushAsync(Page page, bool animated);

        Task<Page> PopAsync();

        Task<Page> PopAsync(bool animated);

        Task PopToRootAsync();

        Task PopToRootAsync(bool animated);

        Task PushModalAsync(Page page);

        Task PushModalAsync(Page page, bool animated);

        Task<Page> PopModalAsync();

        Task<Page> PopModalAsync(bool animated);

        void InsertPageBefore(Page page, Page before);

        void RemovePage(Page page);
    }

    /// <summary>A stack of pages held by an element (a NavigationPage, a shell section), with the app's modal stack.</summary>
    internal sealed class PageStack : INavigation
    {
        private static readonly List<Page> modalPages = new List<Page>();
        private readonly Element owner;
        private readonly bool canPush;
        private readonly List<Page> pages = new List<Page>();

        public PageStack(Element owner, bool canPush)
        {
            this.owner = owner;
            this.canPush = canPush;
        }

        public IReadOnlyList<Page> NavigationStack => pages;

        public IReadOnlyList<Page> ModalStack => modalPages;

        /// <summary>Whether the pages of this stack are shown (its owner is).</summary>
        private bool Showing => owner is Page page ? page.HasAppeared : owner is ShellSection section && section.IsShown;

        public void SetRoot(Page root)
        {
            foreach (var page in pages.ToArray())
            {
                Remove(page);
            }
            pages.Add(root);
            owner.AddLogicalChild(root);
        }

        public void PopToRootSilently()
        {
            foreach (var page in pages.Skip(1).ToArray())
            {
                Remove(page);
            }
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            if (!canPush)
            {
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }
            var previous = pages.LastOrDefault();
            pages.Add(page);
            owner.AddLogicalChild(page);
            Switch(previous, page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (pages.Count <= 1)
            {
                return Task.FromResult<Page>(null);
            }
            var popped = pages.Last();
            Remove(popped);
            Switch(popped, pages.Last());
            return Task.FromResult(popped);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (pages.Count > 1)
            {
                var top = pages.Last();
                PopToRootSilently();
                Switch(top, pages[0]);
            }
            return Task.CompletedTask;
        }

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            var previous = Application.Current?.VisiblePage;
            modalPages.Add(page);
            if (Application.Current != null)
            {
                page.Parent = Application.Current;
            }
            previous?.SendDisappearing();
            page.SendAppearing();
            page.SendNavigatedTo(previous);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (modalPages.Count == 0)
            {
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            }
            var popped = modalPages.Last();
            modalPages.Remove(popped);
            popped.SendDisappearing();
            popped.Parent = null;
            var shown = Application.Current?.VisiblePage;
            shown?.SendAppearing();
            shown?.SendNavigatedTo(popped);
            return Task.FromResult(popped);
        }

        public void InsertPageBefore(Page page, Page before)
        {
            // A page already on the stack is inserted a second time here. Xamarin.Forms throws an
            // ArgumentException instead.
            var index = pages.IndexOf(before);
            if (index < 0)
            {
                throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            }
            pages.Insert(index, page);
            owner.AddLogicalChild(page, index);
        }

        public void RemovePage(Page page)
        {
            // Returns quietly for a page not on the stack or for the only page. Xamarin.Forms
            // throws an ArgumentException for the first and an InvalidOperationException for the
            // second.
            if (!pages.Contains(page) || pages.Count == 1)
            {
                return;
            }
            var wasTop = pages.Last() == page;
            Remove(page);
            if (wasTop)
            {
                Switch(page, pages.Last());
            }
        }

        private void Remove(Page page)
        {
            pages.Remove(page);
            owner.RemoveLogicalChild(page);
        }

        private void Switch(Page from, Page to)
        {
            if (!Showing || modalPages.Count > 0 && !(owner is Page ownerPage && modalPages.Contains(ownerPage)))
            {
                return;
            }
            from?.SendDisappearing();
            to.SendAppearing();
            to.SendNavigatedTo(from);
        }

        internal static Page TopModal => modalPages.LastOrDefault();
    }
}
