// Stand-in for Xamarin.Forms' Application: the app's one Application (Current, the last made), its MainPage (which
// appears when set, the former one disappearing), its resources (where lookups up the element tree end) and the
// theme the user chose.
using System;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        private Page mainPage;
        private ResourceDictionary resources;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (mainPage == value)
                {
                    return;
                }
                var old = mainPage;
                OnPropertyChanging();
                mainPage = value;
                if (old != null)
                {
                    old.SendDisappearing();
                    RemoveLogicalChild(old);
                }
                if (value != null)
                {
                    AddLogicalChild(value);
                    value.SendAppearing();
                }
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set => resources = value;
        }

        public OSAppTheme UserAppTheme { get; set; }

        public OSAppTheme RequestedTheme => UserAppTheme == OSAppTheme.Unspecified ? OSAppTheme.Light : UserAppTheme;

        internal override ResourceDictionary ResourcesOrNull => resources;

        /// <summary>The page the user sees: the top modal page, else the main page's current page.</summary>
        internal Page VisiblePage => PageStack.TopModal?.Shown ?? mainPage?.Shown;

        public void SendStart() => OnStart();

        public void SendSleep() => OnSleep();

        public void SendResume() => OnResume();

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }
    }
}
