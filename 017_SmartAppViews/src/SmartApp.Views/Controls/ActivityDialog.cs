using Xamarin.Forms;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// The busy overlay a page shows while its view model works: a running activity indicator over the current page.
    /// </summary>
    public class ActivityDialog : ContentPage
    {
        public ActivityDialog()
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
            Content = new ActivityIndicator { IsRunning = true, Color = Color.White, VerticalOptions = LayoutOptions.Center };
        }

        public bool IsShown { get; private set; }

        public void Show() => IsShown = true;

        public void Close() => IsShown = false;
    }
}
