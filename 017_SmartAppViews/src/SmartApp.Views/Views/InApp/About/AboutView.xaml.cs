/*
 * Shows an about page bound to a new AboutViewModel; tapping a list item runs the command paired
 * with that item's label.
 */
using System.Collections.Generic;
using System.Windows.Input;
using SmartApp.ViewModel.InApp.About;
using SmartApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.About {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ViewBase<AboutViewModel> {

        public AboutView() { }

        public AboutView(string payload) : this() {
            // The view model must exist before InitializeComponent so that bindings resolve
            // against it once BindingContext is set.
            ViewModel = new AboutViewModel();
            InitializeComponent();
            BindingContext = ViewModel;
            ViewModel.DisplayAlert = OnDisplayAlert;
            // The navigation bar is hidden on Android only.
            if (Device.RuntimePlatform == Device.Android) {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        void HandlePageTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e) {
            // Items must be KeyValuePair<string, ICommand>; any other item type throws
            // InvalidCastException here.
            KeyValuePair<string, ICommand> kcPair = (KeyValuePair<string, ICommand>)e.Item;
            // A null command does nothing.
            kcPair.Value?.Execute(null);
        }

    }
}
