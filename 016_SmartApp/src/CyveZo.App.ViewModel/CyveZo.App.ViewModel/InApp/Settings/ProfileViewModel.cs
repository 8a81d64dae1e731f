/*
 * Resolves the account settings service and starts from an avatar built on an empty name. It then
 * reads the given and family names from secure storage without waiting. Once both have arrived, it
 * rebuilds the avatar and raises change notifications for every property. Each avatar-based
 * property reads the current avatar field, so those properties change only when the field is
 * replaced.
 */
using System.Threading.Tasks;
using MvvmCross;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using Syncfusion.XForms.AvatarView;
using Xamarin.Forms;

namespace SmartApp.ViewModel.InApp.Settings
{
    /// <summary>
    /// The user's profile: the recipient's name and an avatar with its initials; the view shows the details while the
    /// profile is being edited.
    /// </summary>
    public class ProfileViewModel : ViewModelBase
    {
        private readonly IAccountSettingsService accountSettingsService;
        private Avatar avatar;
        private bool editionIsVisible;

        public ProfileViewModel()
        {
            ScreenName = ScreenNameType.ProfileView;
            accountSettingsService = Mvx.IoCProvider.Resolve<IAccountSettingsService>();
            // The placeholder avatar keeps the avatar-based getters working before the stored
            // names load.
            avatar = CreateAvatar(string.Empty);
            // The discarded task means the constructor returns before the names are read, so
            // FirstName and LastName start as null.
            _ = SetNameFromSecureStorage();
        }

        public bool EditionIsVisible
        {
            get => editionIsVisible;
            set
            {
                editionIsVisible = value;
                RaisePropertyChanged(() => EditionIsVisible);
            }
        }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }

        public string UserName => avatar.AvatarName;

        /// <summary>
        /// A new brush is built on each read, from the gradient colours of the current avatar.
        /// </summary>
        public Brush GradientBrush => new LinearGradientBrush
        {
            GradientStops =
            {
                new GradientStop(avatar.GradientStartColor, 0),
                new GradientStop(avatar.GradientEndColor, 1)
            }
        };

        public Color ProfileColor => avatar.ProfileColor;

        public Color TextColor => avatar.TextColor;

        public AvatarCharacter DefinedAvatarItem => avatar.DefinedAvatarItem;

        public ContentType ContentType => avatar.ContentType;

        private static Avatar CreateAvatar(string name) => new Avatar(name, ContentType.Initials, default,
            Color.FromHex("#0F4C81"), Color.FromHex("#5B9BD5"), Color.FromHex("#0F4C81"), Color.FromHex("#FFFFFF"));

        private async Task SetNameFromSecureStorage()
        {
            FirstName = await accountSettingsService.GetSecureUserSetting(UserInfoType.GivenName);
            LastName = await accountSettingsService.GetSecureUserSetting(UserInfoType.FamilyName);
            // Interpolation turns a null part into an empty one and Trim drops the stray space:
            // "Ann" with no family name gives "Ann", and with both missing the name is empty
            // again.
            avatar = CreateAvatar($"{FirstName} {LastName}".Trim());
            // This is needed because FirstName, LastName and the avatar-based properties raise no
            // notifications of their own.
            await RaiseAllPropertiesChanged();
        }
    }
}
