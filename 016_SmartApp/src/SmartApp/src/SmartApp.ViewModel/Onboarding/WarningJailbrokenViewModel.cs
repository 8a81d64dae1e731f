/*
 * View model for the jailbroken-device warning screen; it sets its screen name and supplies the
 * localized warning description.
 */
using SmartApp.Core;
using SmartApp.Core.Services.Tracking;

namespace SmartApp.ViewModel.Onboarding
{
    public class WarningJailbrokenViewModel : ViewModelBase
    {
        public WarningJailbrokenViewModel()
        {
            ScreenName = ScreenNameType.WarningJailbrokenView;
        }

        public string JailbrokenWarningDescription => TextSource.GetText("Security.Warning.Description");
    }
}
