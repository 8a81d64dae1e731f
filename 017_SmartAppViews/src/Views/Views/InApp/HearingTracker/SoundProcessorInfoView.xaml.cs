/*
 * Code-behind for a compiled XAML page that builds its own SoundProcessorInfoViewModel and binds
 * to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SmartApp.ViewModel.InApp.HearingTracker;
using SmartApp.Core.Services;



namespace SmartApp.Views.Views.InApp.HearingTracker
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoundProcessorInfoView : ViewBase<SoundProcessorInfoViewModel>
    {

        #region Constructors

        public SoundProcessorInfoView()
        {
            ViewModel = new SoundProcessorInfoViewModel();
            InitializeComponent();

            // Bindings declared in the XAML resolve against the view model created above.
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Only runs the parameterless constructor.
        /// </summary>
        public SoundProcessorInfoView(string payload) : this()
        {
        }

        #endregion

    }
}
