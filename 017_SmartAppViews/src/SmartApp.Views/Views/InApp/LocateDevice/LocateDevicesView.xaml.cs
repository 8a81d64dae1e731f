/*
 * Code-behind for a page that builds its own view model, binds to it and, on Android, hides the
 * Shell navigation bar. The tooltip command flips tooltip effects on and off, keeping the state in
 * TooltipVisible, which notifies bindings. The close command and leaving the page both hide the
 * tooltips.
 */
using System.Windows.Input;
using SmartApp.ViewModel.InApp.LocateDevice;
using SmartApp.Views.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.LocateDevice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocateDevicesView : ViewBase<LocateDevicesViewModel>
    {
        private ICommand showToolTipCommand;
        private ICommand closeTooltipCommand;
        private bool toolTipVisible;

        public LocateDevicesView()
        {
        }

        public LocateDevicesView(string payload)
            : this()
        {
            ViewModel = new LocateDevicesViewModel();

            InitializeComponent();
            BindingContext = ViewModel;

            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        public ICommand CloseTooltipViewCommand => closeTooltipCommand ?? (closeTooltipCommand = new Command(HideAllToolTips));

        /// <summary>
        /// Created once and cached, each run toggles on the toolTipVisible field, so repeated taps
        /// alternate show and hide.
        /// </summary>
        public ICommand ShowToolTipCommand => showToolTipCommand ?? (showToolTipCommand = new Command(() =>
        {
            if (toolTipVisible)
            {
                HideAllToolTips();
                return;
            }

            ShowAllToolTips();
        }));

        /// <summary>
        /// The setter raises change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool TooltipVisible
        {
            get => toolTipVisible;

            set
            {
                toolTipVisible = value;
                OnPropertyChanged(nameof(TooltipVisible));
            }
        }

        /// <summary>
        /// Tooltips are hidden before leaving, so TooltipVisible is false when the page shows
        /// again.
        /// </summary>
        protected override void OnDisappearing()
        {
            HideAllToolTips();
            base.OnDisappearing();
        }

        private void ShowAllToolTips()
        {
            // Update the Y value of the Margin when tooltip button is clicked to avoid overlaping with safe are height
            TooltipButton.Margin = new Thickness(0, 0, 0, -BottomSafeAreaHeight);
            ToolTipEffect.SetShowToolTip(LocateRSSTop, true);
            
            // Only iOS shows the bottom tooltip; Android shows only LocateRSSTop.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ToolTipEffect.SetShowToolTip(LocateRSSBottom, true);
            }

            TooltipVisible = true;
        }

        private void HideAllToolTips()
        {
            ToolTipEffect.SetShowToolTip(LocateRSSTop, false);
            if (Device.RuntimePlatform == Device.iOS)
            {
                ToolTipEffect.SetShowToolTip(LocateRSSBottom, false);
            }

            TooltipVisible = false;
        }
    }
}
