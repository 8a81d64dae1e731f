using Xamarin.Forms;

namespace SmartApp.Views.Controls.NavigationControl
{
    /// <summary>
    /// The Shell's title bar of a page; its binding context is the page: the back icon goes back, the help icon runs
    /// the page's ShowToolTipCommand.
    /// </summary>
    public class ShellPageTitleView : Grid
    {
        public ShellPageTitleView()
        {
            var backImage = new Image { HorizontalOptions = LayoutOptions.Start };
            backImage.SetBinding(Image.SourceProperty, "NavigateBackImage");
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "ViewModel.NavigationBackCommand");
            backImage.GestureRecognizers.Add(backTap);

            var helpImage = new Image { Source = "help_wht", HorizontalOptions = LayoutOptions.End };
            helpImage.SetBinding(IsVisibleProperty, "ToolTipIsEnabled");
            var helpTap = new TapGestureRecognizer();
            helpTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowToolTipCommand");
            helpImage.GestureRecognizers.Add(helpTap);

            Children.Add(backImage);
            Children.Add(helpImage);
        }
    }
}
