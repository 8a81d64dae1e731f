// Stand-in for Syncfusion's avatar view (Syncfusion.XForms.AvatarView): a view that shows a person's picture, initials
// or one of the drawn characters. It renders nothing; the app names the view and its two content enumerations.
using Xamarin.Forms;

namespace Syncfusion.XForms.AvatarView
{
    public class SfAvatarView : View
    {
    }

    public enum ContentType
    {
        Initials,
    }

    public enum AvatarCharacter
    {
    }
}
