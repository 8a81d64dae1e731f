using Xamarin.Forms;

namespace SmartApp.Views.Views.GuidedConnect
{
    /// <summary>
    /// A step screen of the guided connect in its plainest form: texts and buttons of the GuidedConnectViewModel
    /// (the binding context GuidedConnectView gives it, or the one it inherits), one under the other.
    /// </summary>
    public class GuidedConnectScreen : ContentView
    {
        private readonly StackLayout stack = new StackLayout { Spacing = 20, Padding = new Thickness(30, 20) };

        public GuidedConnectScreen()
        {
            Content = stack;
        }

        protected void AddText(string textPath)
        {
            var label = new Label { TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, textPath);
            stack.Children.Add(label);
        }

        protected void AddButton(string textPath, string commandPath)
        {
            var button = new Button { Style = (Style)Application.Current?.Resources["Button_PrimaryLight"] };
            button.SetBinding(Button.TextProperty, textPath);
            button.SetBinding(Button.CommandProperty, commandPath);
            stack.Children.Add(button);
        }

        protected void AddActivityIndicator()
        {
            stack.Children.Add(new ActivityIndicator { IsRunning = true, Color = Color.White });
        }
    }
}
