/*
 * Builds the online support page by creating its view model, binding the XAML to it, and hiding
 * the Shell navigation bar on Android only.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using SmartApp.ViewModel.InApp;
using SmartApp.Views.Controls.NavigationControl;

namespace SmartApp.Views.Views.InApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnlineSupportView : ViewBase<OnlineSupportViewModel>
    {
        public OnlineSupportView()
        {
            ViewModel = new OnlineSupportViewModel();
            InitializeComponent();
            // The XAML bindings use the same instance that is stored in ViewModel.
            BindingContext = ViewModel;

            if (Device.RuntimePlatform == "Android")
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, so this page is set up the same way as the
        /// default one.
        /// </summary>
        public OnlineSupportView(string payload) : this()
        {
            // the payload is ignored here
        }
    }
}
