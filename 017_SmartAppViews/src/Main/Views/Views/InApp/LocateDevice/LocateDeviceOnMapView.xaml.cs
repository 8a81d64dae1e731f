/*
 * A map page that centers on coordinates from its view model and pins each of the view model's
 * locations, plus a tooltip on a label that one command toggles. Each time the page appears, it
 * waits for the view model to prepare, moves the map to a 50-mile radius around the center and
 * rebuilds the pins. The toolTipVisible flag, exposed as TooltipVisible, records whether the
 * tooltip is shown. Leaving the page or running the close command hides it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartApp.ViewModel.InApp.LocateDevice;
using Xamarin.Forms.Maps;
using System.Windows.Input;

namespace SmartApp.Views.Views.InApp.LocateDevice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocateDeviceOnMapView : ViewBase<LocateDeviceOnMapViewModel>
    {
        ICommand showToolTipCommand;
        ICommand closeTooltipCommand;
        bool toolTipVisible;

        public LocateDeviceOnMapView()
        {
            ViewModel = new LocateDeviceOnMapViewModel();
            InitializeComponent();
            BindingContext = ViewModel;
            NavigationPage.SetHasBackButton(this, false);
            // Android also hides the Shell navigation bar. Other platforms only lose the back
            // button.
            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        public LocateDeviceOnMapView(string payload) : this()
        {
        }

        /// <summary>
        /// Both command properties build their Command on first read and cache it in the backing
        /// field, so later reads return the same instance.
        /// </summary>
        public ICommand CloseTooltipViewCommand => closeTooltipCommand ?? (closeTooltipCommand = new Command(HideAllToolTips));

        public ICommand ShowToolTipCommand => showToolTipCommand ?? (showToolTipCommand = new Command(() =>
        {
            // Acts as a toggle. A tap while the tooltip is shown hides it, and otherwise shows it.
            if (toolTipVisible)
            {
                HideAllToolTips();
                return;
            }
            ShowAllToolTips();
        }));

        public bool TooltipVisible
        {
            get => toolTipVisible;
            set
            {
                toolTipVisible = value;
                // Notification is raised on every set, even when the value is unchanged.
                OnPropertyChanged(nameof(TooltipVisible));
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The map center and SPLocations are read only after this await completes.
            await ViewModel.HandleViewAppearing();

            //  goto position with MapSpan
            MapSpan mapSpan = MapSpan.FromCenterAndRadius(new Position(ViewModel.MapViewModel.MapCenterLatitude, ViewModel.MapViewModel.MapCenterLongitude), Distance.FromMiles(50));
            customMap.MoveToRegion(mapSpan);

            // Clearing first stops pins from piling up when the page appears again.
            customMap.Pins.Clear();

            foreach (var location in ViewModel.SPLocations)
            {
                var newPin = new Pin
                {
                    Label = location.Name,
                    Type = PinType.Place,
                    Position = new Position(location.Latitude, location.Longitude)
                };


                customMap.Pins.Add(newPin);
            }
        }

        protected override void OnDisappearing()
        {
            // Because OnAppearing never shows the tooltip, the page always comes back with it
            // hidden.
            HideAllToolTips();
            base.OnDisappearing();
        }

        private void ShowAllToolTips()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                TooltipButton.Margin = new Thickness(0, 0, 0, -BottomSafeAreaHeight);
            }
            Effects.ToolTipEffect.SetShowToolTip(LocationLabel, true);
            TooltipVisible = true;
        }

        private void HideAllToolTips()
        {
            Effects.ToolTipEffect.SetShowToolTip(LocationLabel, false);
            TooltipVisible = false;
        }
    }
}
