using Xamarin.Forms;

namespace SmartApp.Views.Views.InApp.LocateDevice
{
    /// <summary>
    /// The named elements of the page its hand-written InitializeComponent builds (there is no .xaml, so XamlG made
    /// no fields for them).
    /// </summary>
    public partial class LocateDevicesView
    {
        private LocateDevicesView Self;
        private Frame LocateRSSTop;
        private Frame LocateRSSBottom;
        private Frame BottomAreaCompensation;
        private Button TooltipButton;
        private Grid headerIcon;
        private Grid headerIconUnilateral;
        private Grid bilateralProgressBarParent;
        private Grid bilateralProgressBar;
        private Grid unilateralProgressBarParent;
        private Grid unilateralProgressBar;
    }
}
