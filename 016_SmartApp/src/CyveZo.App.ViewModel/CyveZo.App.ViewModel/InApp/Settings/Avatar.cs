/*
 * Holds the data for one avatar choice: a name, a Syncfusion content type and character, and four
 * colours. All values are set once in the constructor and exposed through getter-only properties,
 * so an instance cannot change after it is built.
 */
using Syncfusion.XForms.AvatarView;

namespace SmartApp.ViewModel.InApp.Settings
{
    public class Avatar
    {
        /// <summary>
        /// Takes the arguments in the same order as the properties below and stores each one
        /// unchanged, with no null or range checks.
        /// </summary>
        public Avatar(string avatarName, ContentType contentType,
            AvatarCharacter definedAvatarItem, Xamarin.Forms.Color gradientStartColor,
             Xamarin.Forms.Color gradientEndColor,
             Xamarin.Forms.Color profileColor,
             Xamarin.Forms.Color textColor)
        {
            AvatarName = avatarName;
            ContentType = contentType;
            DefinedAvatarItem = definedAvatarItem;
            GradientStartColor = gradientStartColor;
            GradientEndColor = gradientEndColor;
            ProfileColor = profileColor;
            TextColor = textColor;
        }


        public string AvatarName { get; }

        public ContentType ContentType { get; }
        public AvatarCharacter DefinedAvatarItem { get; }
        public Xamarin.Forms.Color GradientStartColor { get; }
        public Xamarin.Forms.Color GradientEndColor { get; }
        public Xamarin.Forms.Color ProfileColor { get; }
        public Xamarin.Forms.Color TextColor { get; }
    }
}
