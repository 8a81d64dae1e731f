/*
 * Shows a map page for picking a program's location and choosing whether location may be used. The
 * constructor reads the program id, icon path and name from the payload, builds the view model,
 * and sets the two location choices from its permission flags. On appearing, the map centres on
 * the view model's coordinates with one pin. Each tap moves that pin and writes the coordinates
 * back to the view model. A toggle command shows or hides the tooltip on the location label, and
 * TooltipVisible raises change notifications for bindings.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Locations;
using SmartApp.ViewModel.InApp;
using SmartApp.ViewModel.InApp.RemoteLiveAssist;
using SmartApp.Views.Controls;
using SmartApp.Views.Effects;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Frame = Xamarin.Forms.Frame;

namespace SmartApp.Views.Views.InApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramPlusLocationEditView
        : ViewBase<ProgramPlusLocationEditViewModel>
    {
        private ICommand showToolTipCommand;
        private ICommand closeTooltipCommand;
        private bool toolTipVisible;
        private readonly IPermissionService permissionService;

        public ProgramPlusLocationEditView(string payload)
        {
            permissionService = Mvx.IoCProvider.Resolve<IPermissionService>();

            var programId = GetParameterFromPayload(payload, "ProgramId");
            var programIconPath = GetParameterFromPayload(payload, "ProgramIconPath");
            var programName = GetParameterFromPayload(payload, "ProgramName");

            ViewModel = new ProgramPlusLocationEditViewModel(programId, programIconPath, programName);
            InitializeComponent();
            
            // Lets the view model show alerts through this page's DisplayAlert without holding a
            // reference to the page.
            ViewModel.DisplayAlert = DoDisplayAlert;
            BindingContext = ViewModel;
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetHasBackButton(this, false);
            
            // The refusal box is checked only when permission was asked and not granted. For
            // example, asked true and received false checks DontUseLocation. If permission was
            // never asked, neither box starts checked.
            UseLocation.IsChecked = ViewModel.PermissionReceivedToGeoTagUDP;
            DontUseLocation.IsChecked = !ViewModel.PermissionReceivedToGeoTagUDP &&
                                        ViewModel.AskedPermissionToGeoTagUDP;

            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        public ICommand CloseTooltipViewCommand => closeTooltipCommand ??= new Command(HideAllToolTips);

        /// <summary>
        /// Acts as a toggle: pressing it while the tooltip is visible hides it, otherwise it shows
        /// it.
        /// </summary>
        public ICommand ShowToolTipCommand => showToolTipCommand ??= new Command(() =>
        {
            if (toolTipVisible)
            {
                HideAllToolTips();
                return;
            }

            ShowAllToolTips();
        });

        public bool TooltipVisible
        {
            get => toolTipVisible;
            set
            {
                toolTipVisible = value;
                // Raises the change notification so anything bound to TooltipVisible updates.
                OnPropertyChanged();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // show current devices locked location or user location as default
            var span = MapSpan.FromCenterAndRadius(new Position(ViewModel.Latitude, ViewModel.Longitude),
                Distance.FromKilometers(Core.Services.Locations.Location.ZoomDistance));

            map.MoveToRegion(span);

            var pin = new Pin
            {
                Label = "",
                Type = PinType.Place,
                Position = new Position(ViewModel.Latitude, ViewModel.Longitude),
            };

            map.Pins.Add(pin);
        }

        private void HandleMapTapped(object sender, MapTapEventArgs e)
        {
            // Clearing first keeps at most one pin on the map, so the pin always marks the last
            // tapped point.
            map.Pins.Clear();

            var pin = new Pin
            {
                Label = "",
                Type = PinType.Place,
                Position = e.Position,
            };

            map.Pins.Add(pin);

            // The view model holds the chosen coordinates; the pin only displays them.
            ViewModel.Latitude = e.Position.Latitude;
            ViewModel.Longitude = e.Position.Longitude;
        }

        /// <summary>
        /// This is async void because it is an event handler. A null state and unchecking are
        /// ignored, so only checking the box starts the permission flow.
        /// </summary>
        private async void UseLocation_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked != null)
            {
                if (e.IsChecked.Value)
                {
                    await ViewModel.OnUseLocation(permissionService);
                }
            }
        }

        private void DontUseLocation_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked != null)
            {
                if (e.IsChecked.Value)
                {
                    // Records that the question was answered with a refusal, which is the same
                    // state that checks this box in the constructor.
                    ViewModel.AskedPermissionToGeoTagUDP = true;
                    ViewModel.PermissionReceivedToGeoTagUDP = false;
                }
            }
        }

        private void ShowAllToolTips()
        {
            // A negative bottom margin equal to the safe-area height pulls the button down into
            // that area.
            TooltipButton.Margin = new Thickness(0, 0, 0, -BottomSafeAreaHeight);

            ToolTipEffect.SetShowToolTip(SelectLocationLabel, true);
            TooltipVisible = true;
        }

        private void HideAllToolTips()
        {
            ToolTipEffect.SetShowToolTip(SelectLocationLabel, false);
            TooltipVisible = false;
        }

        private Task<bool> DoDisplayAlert(string title, string message, string accept, string cancel)
        {
            return AlertHelper.DoDisplayAlert(DisplayAlert, title, message, accept, cancel);
        }
    }
}
