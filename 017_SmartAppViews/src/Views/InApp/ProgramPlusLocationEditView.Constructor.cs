/*
 * Parameterless constructor for a Xamarin.Forms view typed to ProgramPlusLocationEditViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartApp.ViewModel.InApp;

namespace SmartApp.Views.Views.InApp
{
    public partial class ProgramPlusLocationEditView : ViewBase<ProgramPlusLocationEditViewModel>
    {
        public ProgramPlusLocationEditView()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
