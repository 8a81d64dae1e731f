using SmartApp.Views.Controls;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace SmartApp.Views.Views.InApp
{
    /// <summary>
    /// The named elements of the page its hand-written InitializeComponent builds (there is no .xaml, so XamlG made
    /// no fields for them).
    /// </summary>
    public partial class ProgramPlusLocationEditView
    {
        private ProgramPlusLocationEditView Self;
        private Frame AndroidTopNavigationBar;
        private Frame SelectLocationLabel;
        private Frame BottomAreaCompensation;
        private ExtendedMap map;
        private SfRadioGroup radioGroup;
        private SfRadioButton UseLocation;
        private SfRadioButton DontUseLocation;
        private Button TooltipButton;
    }
}
