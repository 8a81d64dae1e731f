/*
 * Popup that warns about a jailbroken device: it creates its own view model, binds to it, exposes
 * the view model's warning text and offers a command that closes the popup.
 */
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartApp.ViewModel.Onboarding;
using System.Windows.Input;

namespace SmartApp.Views.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarningJailbrokenView: PopupBase<WarningJailbrokenViewModel>
    {
        public WarningJailbrokenView()
        {
            ViewModel = new WarningJailbrokenViewModel();
            InitializeComponent();
            BindingContext = ViewModel;
        }

        public string JailbrokenWarningDescription => ViewModel.JailbrokenWarningDescription;

        /// <summary>
        /// Each read of this property builds a new Command; running it sets IsOpen to false.
        /// </summary>
        public ICommand CloseCommand => new Command(() => IsOpen = false);
    }
}
