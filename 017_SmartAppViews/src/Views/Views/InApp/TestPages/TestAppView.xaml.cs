/*
 * Code-behind for a test page that creates its own view model, loads the compiled XAML, binds the
 * page to that view model and hides the Shell navigation bar on Android.
 */
using SmartApp.ViewModel.InApp.TestPages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.TestPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestAppView : ViewBase<TestAppViewModel>
    {
        public TestAppView()
        {
            ViewModel = new TestAppViewModel();
            InitializeComponent();
            BindingContext = ViewModel;
            // Only on Android is the Shell navigation bar hidden; other platforms keep it.
            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        public TestAppView(string payload) : this() { }
    }
}
