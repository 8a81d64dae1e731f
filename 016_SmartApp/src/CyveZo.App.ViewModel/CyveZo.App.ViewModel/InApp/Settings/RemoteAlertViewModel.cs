/*
 * Resolves the account settings service and loads the stored remote-alert number into MobileNumber
 * without waiting; the setter notifies the view. The save command writes whatever MobileNumber
 * holds back under the same key and then closes. The close command closes without writing.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using Xamarin.Forms;

namespace SmartApp.ViewModel.InApp.Settings
{
    /// <summary>
    /// The mobile number remote alerts go to: shown as stored, saved on request.
    /// </summary>
    public class RemoteAlertViewModel : ViewModelBase
    {
        private readonly IAccountSettingsService accountSettingsService;
        private ICommand closeCommand;
        private ICommand saveCommand;
        private string mobileNumber;

        public RemoteAlertViewModel()
        {
            ScreenName = ScreenNameType.RemoteAlertView;
            accountSettingsService = Mvx.IoCProvider.Resolve<IAccountSettingsService>();
            // Until this read completes, MobileNumber stays null unless the user has typed a
            // number.
            _ = SetMobileNumberFromSecureStorage();
        }

        public string TitleText => TextSource.GetText("GUI.BurgerMenu.RemoteAlert");

        public string MobileNumber
        {
            get => mobileNumber;
            set
            {
                mobileNumber = value;
                RaisePropertyChanged(() => MobileNumber);
            }
        }

        /// <summary>
        /// The ??= creates each command on first read and returns that same instance afterwards.
        /// </summary>
        public ICommand CloseCommand => closeCommand ??= new Command(async () => await Close());

        public ICommand SaveCommand => saveCommand ??= new Command(async () =>
        {
            // Close is reached only after the write completes; if the write throws, the screen is
            // not closed.
            await accountSettingsService.SetSecureUserSetting(UserInfoType.RemoteAlertMobileNumber, MobileNumber);
            await Close();
        });

        private async Task SetMobileNumberFromSecureStorage()
        {
            MobileNumber = await accountSettingsService.GetSecureUserSetting(UserInfoType.RemoteAlertMobileNumber);
        }
    }
}
