/*
 * A BoxView whose fill follows SeperationColor.
 */
using Xamarin.Forms;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// A thin line between rows, of SeperationColor.
    /// </summary>
    public class Seperator : BoxView
    {
        /// <summary>
        /// The callback copies each new value into BoxView.Color. It is not raised for the default,
        /// so a separator that is never set keeps the Color it already has.
        /// </summary>
        public static readonly BindableProperty SeperationColorProperty = BindableProperty.Create(nameof(SeperationColor), typeof(Color), typeof(Seperator), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((Seperator)bindable).Color = (Color)newValue);

        public Color SeperationColor
        {
            get => (Color)GetValue(SeperationColorProperty);
            set => SetValue(SeperationColorProperty, value);
        }
    }
}
