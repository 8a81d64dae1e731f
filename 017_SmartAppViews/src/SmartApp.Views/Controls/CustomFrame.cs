/*
 * Declares two bindable properties for a shadow, with a colour that defaults to Color.Default and
 * a radius that defaults to 0. The class itself draws nothing with them.
 */
using Xamarin.Forms;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// A frame with a shadow of its own colour and radius.
    /// </summary>
    public class CustomFrame : Frame
    {
        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(CustomFrame), Color.Default);
        /// <summary>
        /// The default is written as 0f because it has to match the declared float type of the
        /// property.
        /// </summary>
        public static readonly BindableProperty ShadowRadiusProperty = BindableProperty.Create(nameof(ShadowRadius), typeof(float), typeof(CustomFrame), 0f);

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }

        public float ShadowRadius
        {
            get => (float)GetValue(ShadowRadiusProperty);
            set => SetValue(ShadowRadiusProperty, value);
        }
    }
}
