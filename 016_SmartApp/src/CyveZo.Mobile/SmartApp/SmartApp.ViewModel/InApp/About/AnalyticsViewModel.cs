/*
 * Analytics consent screen: sets its screen name, starts the send-analytics checkbox from the
 * stored user choice, and offers a back command that closes the view.
 */
using System.Windows.Input;
using SmartApp.Core;
using SmartApp.Core.Services.Tracking;
using Xamarin.Forms;

namespace SmartApp.ViewModel.InApp.About
{
    public class AnalyticsViewModel : AnalyticsViewModelBase
    {
        private ICommand navigationBackCommand;

        public AnalyticsViewModel()
        {
            ScreenName = ScreenNameType.AnalyticsView;
            // settingsService is inherited from AnalyticsViewModelBase; the stored choice seeds
            // the checkbox each time this view model is constructed.
            SendAnalyticsIsChecked = settingsService.UserHasSelectedSendAnalytics;
        }

        public ICommand NavigationBackCommand => navigationBackCommand ??
                                                 (navigationBackCommand = new Command(async () =>
                                                 {
                                                     await Close();
                                                 }));
    }
}
