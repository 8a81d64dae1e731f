/*
 * An observable list of menu items forming one flyout group, with a settable flag, set through the
 * constructor, that turns off the group separator.
 */
using System.Collections.ObjectModel;

namespace SmartApp.ViewModel.FlyoutMenu
{
    public class GroupedMenuModel : ObservableCollection<MenuItemModel>
    {
        public GroupedMenuModel(bool disableSeparator = false)
        {
            DisableGroupSeparator = disableSeparator;
        }

        public bool DisableGroupSeparator { get; set; }
    }
}
