/*
 * Fills the application's resource dictionary and only then creates the shell as MainPage. The
 * button styles are built from the same colour values registered as resources, so changing a
 * colour changes both. ResourceDictionary.Add throws on a duplicate key, so each key here can be
 * added only once. The indexer throws KeyNotFoundException for a missing key, so these keys must
 * be added before any page that looks them up is created.
 */
using SmartApp.Views.Converters;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace SmartApp.Views
{
    /// <summary>
    /// The app's Xamarin.Forms application: the resources the pages name (colours, button styles, the tooltip's inset,
    /// the IsVisibleToGridLength converter) and the shell as its main page.
    /// </summary>
    public class FormsApp : Application
    {
        public FormsApp()
        {
            // Kept in locals because the button styles below reuse them as well as registering
            // them under their own keys.
            var bahaBackgroundColor = Color.FromHex("#384967");
            var callanoColor = Color.FromHex("#F1BE48");
            Resources.Add("bahaBackgroundColor", bahaBackgroundColor);
            Resources.Add("callanoColor", callanoColor);
            Resources.Add("oblalinBackgroundColor", Color.FromHex("#2B3A55"));
            Resources.Add("toolTipColor", Color.FromHex("#FFF4D6"));
            // Stored as a double, not an int, so anything that reads this resource as a double
            // gets the value unchanged.
            Resources.Add("toolTipIconLeftInset", -40d);
            Resources.Add("IsVisibleToGridLength", new IsVisibleToGridLengthConverter());

            // Each disabled style has the same colours as its enabled pair and differs only in
            // opacity: 1 becomes 0.5.
            Resources.Add("Button_PrimaryDark", ButtonStyle(callanoColor, Color.Black, 1));
            Resources.Add("Button_PrimaryDark_Disabled", ButtonStyle(callanoColor, Color.Black, 0.5));
            Resources.Add("Button_PrimaryLight", ButtonStyle(Color.White, bahaBackgroundColor, 1));
            Resources.Add("Button_PrimaryLight_Disabled", ButtonStyle(Color.White, bahaBackgroundColor, 0.5));
            Resources.Add("SFButton_Primary", new Style(typeof(SfButton))
            {
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = callanoColor } }
            });
            Resources.Add("SFButton_Close", new Style(typeof(SfButton))
            {
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent } }
            });

            // Set last, so the shell and the pages it builds are created only after every resource
            // above exists.
            MainPage = new AppShell();
        }

        /// <summary>
        /// Builds an implicit-free Style targeting Button from four setters; for example,
        /// ButtonStyle(White, bahaBackgroundColor, 0.5) gives a white, half-transparent button with
        /// coloured text and a corner radius of 25.
        /// </summary>
        private static Style ButtonStyle(Color background, Color text, double opacity)
        {
            return new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = background },
                    new Setter { Property = Button.TextColorProperty, Value = text },
                    new Setter { Property = VisualElement.OpacityProperty, Value = opacity },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 25 }
                }
            };
        }
    }
}
