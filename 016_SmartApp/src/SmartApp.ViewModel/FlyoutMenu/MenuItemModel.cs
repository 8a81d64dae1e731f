/*
 * Holds what one flyout menu entry shows and the command it runs when chosen.
 */
using System.Windows.Input;

namespace SmartApp.ViewModel.FlyoutMenu
{
    public class MenuItemModel
    {
        public string Name { get; set; }

        public bool BadgeEnabled { get; set; }

        /// <summary>
        /// The badge count is held as text and starts as "0" rather than null.
        /// </summary>
        public string BadgeCount { get; set; } = "0";

        public bool IsEnabled { get; set; }

        public ICommand PageNavigationCommand { get; set; }
    }
}
