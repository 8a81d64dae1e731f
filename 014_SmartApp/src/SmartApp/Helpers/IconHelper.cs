namespace SmartApp.Core.Helpers
{
    /// <summary>
    /// Names of the program icons: each icon has a default look and an inverted one for the selected program
    /// ("..._default" and "..._selected").
    /// </summary>
    public static class IconHelper
    {
        private const string Default = "_default";
        private const string Selected = "_selected";

        /// <summary>
        /// The icons the user-defined copies of the demo programs start with, in the order of the programs.
        /// </summary>
        public static readonly string[] DEMO_UDP_DEFAULT_ICON_PATH_LIST =
        {
            "udp_icon_everyday_default", "udp_icon_noise_default", "udp_icon_music_default", "udp_icon_outdoor_default",
            "udp_icon_books_default", "udp_icon_large_group_default", "udp_icon_tv_default", "udp_icon_small_group_default",
            "udp_icon_ship_default", "udp_icon_board_default"
        };

        public static string GetInvertedIconPath(string iconPath)
        {
            if (string.IsNullOrEmpty(iconPath))
            {
                return iconPath;
            }
            return iconPath.Contains(Default) ? iconPath.Replace(Default, Selected) : iconPath.Replace(Selected, Default);
        }

        public static string GetIconPathForOriginalProgramIconIndex(int iconIndex) => $"sp_program_{iconIndex}{Default}";
    }
}
