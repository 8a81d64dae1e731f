/*
 * Builds the profile page around its own ProfileViewModel and lets one button switch the model's
 * edit mode, using the button's caption to track whether editing is on.
 */
using SmartApp.ViewModel.InApp.Settings;
using MvvmCross.Plugin.Messenger;
using MvvmCross;
using CyveZo.App.Common;
using System;
using Xamarin.Forms;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;


namespace SmartApp.Views.Views.InApp
{
    public partial class ProfileView : ViewBase<ProfileViewModel>
    {
        MvxSubscriptionToken deviceUpdateToken;
        readonly IMvxMessenger messenger;

        /// <summary>
        /// Hands all setup to the parameterless constructor.
        /// </summary>
        public ProfileView(string payload)
            : this()
        {          
        }
        public ProfileView()
        {
            ViewModel = new ProfileViewModel();
            InitializeComponent();
            this.BindingContext = ViewModel;
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            // Only Android hides the Shell navigation bar for this page; other platforms keep it.
            if (Device.RuntimePlatform == "Android")
            {
                Shell.SetNavBarIsVisible(this, false);
            }

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void CmdButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // The caption holds the toggle state: "Edit Profile" turns editing on and shows
            // "Done", while any other caption turns editing off and restores "Edit Profile", so
            // the text must match exactly.
            if ((sender as Button).Text == "Edit Profile")
            {
                (sender as Button).Text = "Done";
                ViewModel.EditionIsVisible = true;
            }
            else
            {
                (sender as Button).Text = "Edit Profile";
                ViewModel.EditionIsVisible = false;
            }
        }
    }
}
