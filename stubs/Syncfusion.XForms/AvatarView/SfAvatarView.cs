// Stand-in for Syncfusion's avatar view (Syncfusion.XForms.AvatarView): a view that shows a person's picture, initials
// or one of the drawn characters (ContentType), with the name it takes the initials from, their colour and the
// view's border and background. It holds them and renders nothing.
using Xamarin.Forms;

namespace Syncfusion.XForms.AvatarView
{
    public class SfAvatarView : View
    {
        public static readonly BindableProperty ContentTypeProperty = BindableProperty.Create(nameof(ContentType), typeof(ContentType), typeof(SfAvatarView), ContentType.Initials);
        public static readonly BindableProperty InitialsTypeProperty = BindableProperty.Create(nameof(InitialsType), typeof(InitialsType), typeof(SfAvatarView), InitialsType.DoubleCharacter);
        public static readonly BindableProperty AvatarNameProperty = BindableProperty.Create(nameof(AvatarName), typeof(string), typeof(SfAvatarView));
        public static readonly BindableProperty AvatarCharacterProperty = BindableProperty.Create(nameof(AvatarCharacter), typeof(AvatarCharacter), typeof(SfAvatarView));
        public static readonly BindableProperty InitialsColorProperty = BindableProperty.Create(nameof(InitialsColor), typeof(Color), typeof(SfAvatarView), Color.Default);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfAvatarView), Color.Default);
        public static readonly BindableProperty BackgroundGradientProperty = BindableProperty.Create(nameof(BackgroundGradient), typeof(Brush), typeof(SfAvatarView));
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfAvatarView), 0d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfAvatarView), FontAttributes.None);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfAvatarView), 14d);

        public ContentType ContentType { get => (ContentType)GetValue(ContentTypeProperty); set => SetValue(ContentTypeProperty, value); }

        public InitialsType InitialsType { get => (InitialsType)GetValue(InitialsTypeProperty); set => SetValue(InitialsTypeProperty, value); }

        public string AvatarName { get => (string)GetValue(AvatarNameProperty); set => SetValue(AvatarNameProperty, value); }

        public AvatarCharacter AvatarCharacter { get => (AvatarCharacter)GetValue(AvatarCharacterProperty); set => SetValue(AvatarCharacterProperty, value); }

        public Color InitialsColor { get => (Color)GetValue(InitialsColorProperty); set => SetValue(InitialsColorProperty, value); }

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

        public Brush BackgroundGradient { get => (Brush)GetValue(BackgroundGradientProperty); set => SetValue(BackgroundGradientProperty, value); }

        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }

    /// <summary>
    /// Only Initials here; Syncfusion's enum has more kinds of content, such as AvatarCharacter and
    /// Custom.
    /// </summary>
    public enum ContentType
    {
        Initials,
    }

    /// <summary>
    /// Only DoubleCharacter here; Syncfusion's enum also has SingleCharacter.
    /// </summary>
    public enum InitialsType
    {
        DoubleCharacter,
    }

    /// <summary>
    /// Empty here, so no drawn character can be chosen; Syncfusion's enum lists the drawn avatars.
    /// </summary>
    public enum AvatarCharacter
    {
    }
}
