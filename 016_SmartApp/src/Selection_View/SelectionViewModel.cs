/*
 * Offers the choice between using the app live with a device and trying a demo. Each command
 * closes this view before navigating on. The demo path also switches the connection service into
 * demo mode before it opens the home view.
 */
using MvvmCross;
using MvvmCross.Commands;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;

namespace SmartApp.ViewModel
{
    public class SelectionViewModel : ViewModelBase
    {
        private readonly IConnectionService connectionService;

        public SelectionViewModel()
        {
            connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
        }

        /// <summary>
        /// A new command instance is built on every read of this property rather than cached; the
        /// same holds for the other two commands.
        /// </summary>
        public IMvxAsyncCommand GoToNextViewCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await Close();
                    await NavigateTo(NavigationRoute.PrivacyView);
                });
            }
        }

        public IMvxAsyncCommand StartDemoCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await Close();
                    // Demo mode is set after Close and before navigation, so the home view opens
                    // with demo mode already on.
                    connectionService.SetDemoMode(true);
                    await NavigateTo(NavigationRoute.HomeView);
                });
            }
        }

        public IMvxAsyncCommand CloseCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await Close();
                });
            }
        }

        public string GetStartedText => TextSource.GetText("Content.DemoLive.Title");

        public string GetStartedButtonText => TextSource.GetText("GUI.Live.Button");

        public string DemoModeText => TextSource.GetText("Content.DemoLive.Demo");

        public string DemoModeButtonText => TextSource.GetText("GUI.Demo.Button");
    }
}
