using SmartApp.Core.Services.Presets;
using SmartApp.ViewModel.InApp.Equalizer;
using Xamarin.Forms;

namespace SmartApp.Views.Views.InApp.Equalizer
{
    /// <summary>
    /// The equalizer of the program its payload names (ProgramId) on a pair of sound processors: HomeViewModel navigates to it.
    /// </summary>
    public partial class DualEqualizerView : ViewBase<DualEqualizerViewModel>
    {
        public DualEqualizerView(string payload)
        {
            ViewModel = new DualEqualizerViewModel(GetParameterFromPayload(payload, "ProgramId"));
            InitializeComponent();
        }

        private void HandlePresetTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel.ActivePresetId = ((IPreset)e.Item).Id;
        }
    }
}
