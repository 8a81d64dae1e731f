using SmartApp.ViewModel;
using Xamarin.Forms;

namespace SmartApp.Views.Views.GuidedConnect.TrustedBond
{
    /// <summary>
    /// The trusted bond with the sound processors is being made; the screen has its own view model.
    /// </summary>
    public class TrustedBondScreen : GuidedConnectScreen
    {
        public TrustedBondScreen()
        {
            ViewModel = new TrustedBondViewModel();
            BindingContext = ViewModel;
            AddText("TrustedBondProgressText");
            AddActivityIndicator();
        }

        public TrustedBondViewModel ViewModel { get; }

        /// <summary>
        /// Starts the bond procedure for the guided connect the user sees (the shell's guided connect page, not one
        /// that is only loaded).
        /// </summary>
        public void InitiateTrustedBond()
        {
            if (Shell.Current?.CurrentPage is GuidedConnectView)
            {
                ViewModel.InitializeTrustedBondProcess();
            }
        }

        public void OnDisappear()
        {
            ViewModel.Clear();
        }
    }

    /// <summary>
    /// The trusted bond failed: try again, or leave.
    /// </summary>
    public class TrustedBondFailedScreen : GuidedConnectScreen
    {
        public TrustedBondFailedScreen()
        {
            AddText("TrustedBondFailedText");
            AddButton("RetryText", "RetryTrustedBondCommand");
            AddButton("ExitGuidedConnectText", "ExitGuidedConnectCommand");
        }
    }
}
