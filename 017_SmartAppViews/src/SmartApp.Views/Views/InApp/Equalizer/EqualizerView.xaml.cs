using SmartApp.Core.Services.Presets;
using SmartApp.ViewModel.InApp.Equalizer;
using Xamarin.Forms;

namespace SmartApp.Views.Views.InApp.Equalizer
{
    /// <summary>
    /// The equalizer of the program its payload names (ProgramId): HomeViewModel navigates to it.
    /// </summary>
    public partial class EqualizerView : ViewBase<EqualizerViewModel>
    {
        public EqualizerView(string payload)
        {
            ViewModel = new EqualizerViewModel(GetParameterFromPayload(payload, "ProgramId"));
            InitializeComponent();
        }

        private void HandlePresetTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel.ActivePresetId = ((IPreset)e.Item).Id;
        }
    }
}
