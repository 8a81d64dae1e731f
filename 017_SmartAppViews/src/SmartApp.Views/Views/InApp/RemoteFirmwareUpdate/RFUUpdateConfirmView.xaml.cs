/*
 * Builds a page whose view model depends on a "side" value read from a navigation payload string,
 * then loads the XAML, binds it and routes the view model's alerts to the page; each time the page
 * appears, the shell back button is pointed at the view model's back command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartApp.Core;
using SmartApp.ViewModel.InApp;
using CyveZo.App.Common;
using SmartApp.Views.Controls;
using SmartApp.ViewModel;

namespace SmartApp.Views.Views.InApp.RemoteFirmwareUpdate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]

    public partial class RFUUpdateConfirmView : ViewBase<RFUUpdateConfirmViewModel>
    {

        #region Constructors
        public RFUUpdateConfirmView()
        {

        }

        public RFUUpdateConfirmView(string payload) : this()
        {
            // Enum.Parse throws if the value is not a Side member name.
            var side = (Side)Enum.Parse(typeof(Side), GetParameterFromPayload(payload, "side"));
            ViewModel = new(side);

            InitializeComponent();

            BindingContext = ViewModel;
            ViewModel.DisplayAlert = OnDisplayAlert;
            // Only Android hides the shell navigation bar.
            if (Device.RuntimePlatform == Device.Android)
                Shell.SetNavBarIsVisible(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The back behavior is reset on every appearance.
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
            {
                IsEnabled = true,
                Command = ViewModel.NavigationBackCommand,
            });
        }

        #endregion
    }
}
