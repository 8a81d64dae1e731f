/*
 * Shows a list of signal items and highlights the tapped one while the device simulates it. A tap
 * records the tapped cell in ViewCell_ItemTapped and also passes the item to the view model's
 * command. Device status messages, delivered on the main thread, then recolor the recorded cell
 * and lock or unlock the list. The subscription lasts while the page is visible: it is dropped on
 * disappearing and recreated on appearing, and the token is null whenever no subscription is held.
 */
using System;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core.Services.Connection;
using SmartApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimulateSignalsView : ViewBase<SimulateSignalsViewModel>
    {
        #region Private

        private IMvxMessenger messenger;
        private MvxSubscriptionToken deviceUpdateToken;
        /// <summary>
        /// Cell that status messages recolor; set together with previousSelectedCell on each tap.
        /// </summary>
        private ViewCell selectedCell;
        /// <summary>
        /// Cell whose frame background is restored on the next tap.
        /// </summary>
        private ViewCell previousSelectedCell;

        #endregion

        #region Constructor
        public SimulateSignalsView()
        {
            ViewModel = new SimulateSignalsViewModel();

            InitializeComponent();

            BindingContext = ViewModel;

            messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
            deviceUpdateToken = messenger
                    .SubscribeOnMainThread<DeviceUpdateMessage>(OnDeviceUpdate);
        }

        public SimulateSignalsView(string payload) : this()
        {
        }
        #endregion

        #region Override
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Skips the first appearance, since the constructor already subscribed, so there is
            // never a second subscription.
            if (deviceUpdateToken == null)
            {
                deviceUpdateToken = messenger
                        .SubscribeOnMainThread<DeviceUpdateMessage>(OnDeviceUpdate);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (deviceUpdateToken != null)
            {
                messenger.Unsubscribe<DeviceUpdateMessage>(deviceUpdateToken);
                // Clearing the token lets OnAppearing subscribe again.
                deviceUpdateToken = null;
            }
        }
        #endregion

        #region Private Methods
        private void HandleMelodyItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel.ItemTappedCommand.Execute(e.Item);
        }

        private void ViewCell_ItemTapped(object sender, EventArgs e)
        {
            // Restores the old cell's frame background before the new cell is tracked; the label
            // text color is left as set.
            if (previousSelectedCell!=null)
            {
                var container = (Frame)previousSelectedCell.FindByName("cellContainer");
                container.BackgroundColor = Color.FromHex("#384967");
            }
            
            // A cell with no View is not tracked, so the earlier cell stays the target.
            if (((ViewCell)sender).View != null)
            {
                selectedCell = (ViewCell)sender;
                previousSelectedCell = (ViewCell)sender;
            }
        }
        // Set backgroundColor for selected ViewCell
        private void OnDeviceUpdate(DeviceUpdateMessage message)
        {
            if (message.Status == DeviceUpdateState.DEVICE_SIMULATING_SIGNAL && selectedCell != null)
            {
                var container = (Frame)selectedCell.FindByName("cellContainer");
                container.BackgroundColor = Color.FromHex("#F1BE48");

                var name = (Label)selectedCell.FindByName("melodyName");
                name.TextColor = Color.FromHex("#ffffff");
                // Taps are blocked until the ended status arrives and enables the list again.
                listView.IsEnabled = false;
            }

            if (message.Status == DeviceUpdateState.DEVICE_SIMULATIONG_SIGNAL_ENDED && selectedCell != null)
            {
                var container = (Frame)selectedCell.FindByName("cellContainer");
                container.BackgroundColor = Color.FromHex("#384967");

                listView.IsEnabled = true;
            }

        }
        #endregion
    }
}
