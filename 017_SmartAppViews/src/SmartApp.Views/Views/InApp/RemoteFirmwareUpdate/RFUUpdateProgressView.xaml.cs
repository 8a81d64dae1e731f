/*
 * Shows firmware update progress for the side named in the navigation payload and keeps the user
 * on the page. The payload constructor builds the view model before binding it, and OnAppearing
 * reapplies the navigation lockdown each time the page shows.
 */
using CyveZo.App.Common;
using SmartApp.Core;
using SmartApp.Views.Controls;
using SmartApp.ViewModel.InApp;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using BackButtonBehavior = Xamarin.Forms.BackButtonBehavior;

namespace SmartApp.Views.Views.InApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class RFUUpdateProgressView
    {
        public RFUUpdateProgressView()
        {
        }

        public RFUUpdateProgressView(string payload) : this()
        {
            // Enum.Parse throws when the value is not a Side member name, so a bad payload fails
            // construction.
            var side = (Side)Enum.Parse(typeof(Side), GetParameterFromPayload(payload, "side"));
            ViewModel = new RFUUpdateProgressViewModel(side);
            InitializeComponent();
            BindingContext = ViewModel;
            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so it never leaves the page.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }
            else
            {
                // Other platforms keep the Shell bar but disable its back button and replace its
                // icon.
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                {
                    IsEnabled = false,
                    Command = null,
                    IconOverride = "empty.png"
                });
            }
        }
    }
}
