/*
 * Builds an image of the close icon, aligned to the end, and wires a tap on it to run whatever
 * command is held in CloseCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace SmartApp.Views.Controls.NavigationControl
{
    /// <summary>
    /// The title bar of a navigation page: a close icon that runs CloseCommand.
    /// </summary>
    public class NavigationPageTitleView : ContentView
    {
        public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create(nameof(CloseCommand), typeof(ICommand), typeof(NavigationPageTitleView));

        public NavigationPageTitleView()
        {
            var closeImage = new Image { Source = "close_wht.png", HorizontalOptions = LayoutOptions.End };
            var closeTap = new TapGestureRecognizer();
            // The binding's source is this view and not its binding context, so the tap follows
            // CloseCommand on the view itself. A later change of CloseCommand reaches the tap, and
            // while the property is null a tap does nothing.
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(CloseCommand), source: this));
            closeImage.GestureRecognizers.Add(closeTap);
            Content = closeImage;
        }

        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }
    }
}
