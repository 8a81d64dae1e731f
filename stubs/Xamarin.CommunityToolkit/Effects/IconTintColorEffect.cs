// Stand-in for Xamarin.CommunityToolkit's IconTintColorEffect: the colour an image or an image button is tinted with,
// an attached property (TintColor) that the view keeps. Nothing is tinted.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class IconTintColorEffect
    {
        /// <summary>
        /// Only stored here; the toolkit also attaches the tint effect to the view.
        /// </summary>
        public static readonly BindableProperty TintColorProperty = BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(IconTintColorEffect), default(Color));

        public static Color GetTintColor(BindableObject element) => (Color)element.GetValue(TintColorProperty);

        public static void SetTintColor(BindableObject element, Color value) => element.SetValue(TintColorProperty, value);
    }
}
