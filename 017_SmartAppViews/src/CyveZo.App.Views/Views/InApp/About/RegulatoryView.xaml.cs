/*
 * Regulatory screen that builds its own RegulatoryViewModel as binding context, hides the Shell
 * navigation bar on Android, and passes a tap gesture on to the view model to enable a logging
 * menu.
 */
using System;
using SmartApp.ViewModel.InApp.About;
using SmartApp.Views.Controls.NavigationControl;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegulatoryView : ViewBase<RegulatoryViewModel>
    {
        public RegulatoryView()
        {
            InitializeComponent();
            BindingContext = new RegulatoryViewModel();
            // Other platforms keep Shell's default navigation bar.
            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        /// <summary>
        /// The payload is ignored, so this builds the same page as the parameterless constructor.
        /// </summary>
        public RegulatoryView(string payload) : this()
        {
        }

        void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            ViewModel.EnableLoggingMenu();
        }
    }
}
