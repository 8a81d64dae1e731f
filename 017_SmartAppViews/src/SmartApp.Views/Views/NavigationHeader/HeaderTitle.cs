/*
 * Shows a bold, vertically centred label whose text and colour follow this view's TitleText and
 * TextColor properties.
 */
using Xamarin.Forms;

namespace SmartApp.Views.Views.NavigationHeader
{
    /// <summary>
    /// A page's title in its top bar.
    /// </summary>
    public class HeaderTitle : ContentView
    {
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create(nameof(TitleText), typeof(string), typeof(HeaderTitle));
        /// <summary>
        /// Defaults to white, so a title that never sets TextColor is drawn white.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(HeaderTitle), Color.White);

        public HeaderTitle()
        {
            var label = new Label { FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
            // Bound to the view itself, not to its BindingContext, so the page sets TitleText on
            // the header and the inner label follows it.
            label.SetBinding(Label.TextProperty, new Binding(nameof(TitleText), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            Content = label;
        }

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
    }
}
