using MvvmCross;
using SmartApp.Core.Services.Connection;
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
        /// that is only loaded), unless the bond is made already: the procedure would then wait for a setup that is
        /// over, and the guided connect, which stops its checks while it runs, would not go on to connect.
        /// </summary>
        public void InitiateTrustedBond()
        {
            if (Shell.Current?.CurrentPage is GuidedConnectView
                && Mvx.IoCProvider.Resolve<ITrustedBondService>().CurrentStage != TrustedBondStage.Established)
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
