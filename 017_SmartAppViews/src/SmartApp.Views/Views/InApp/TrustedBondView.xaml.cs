/*
 * Popup view that creates its own view model, binds its XAML to it, and re-exposes two of the view
 * model's progress values as read-only properties.
 */
using SmartApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class TrustedBondView : PopupBase<TrustedBondViewModel>
    {
        public TrustedBondView()
        {
            ViewModel = new TrustedBondViewModel();
            InitializeComponent();
            // Bindings declared in the XAML resolve against this view model.
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Each read is forwarded to the view model.
        /// </summary>
        public string TrustedBondProgressText { get => ViewModel.TrustedBondProgressText; }
        public string TrustedBondProgressImagePath { get => ViewModel.TrustedBondProgressImagePath; }
    }
}
