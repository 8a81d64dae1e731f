using SmartApp.Core.Services.Connection;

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

        /// <summary>
        /// The icons a user can choose for a user-defined program: the same set.
        /// </summary>
        public static readonly string[] UDP_DEFAULT_ICON_PATH_LIST = DEMO_UDP_DEFAULT_ICON_PATH_LIST;

        public static string GetInvertedIconPath(string iconPath)
        {
            if (string.IsNullOrEmpty(iconPath))
            {
                return iconPath;
            }
            return iconPath.Contains(Default) ? iconPath.Replace(Default, Selected) : iconPath.Replace(Selected, Default);
        }

        public static string GetIconPathForOriginalProgramIconIndex(int iconIndex) => $"sp_program_{iconIndex}{Default}";

        public static string GetIconPath(string presetName) => $"preset_icon_{ToFileName(presetName)}{Default}";

        public static string GetHeaderIconPath(string programName) => $"header_icon_{ToFileName(programName)}";

        /// <summary>
        /// The sound processor information screen shows a program's icon in its default look.
        /// </summary>
        public static string GetSoundProcessorInfoIcon(string iconPath) => iconPath?.Replace(Selected, Default);

        public static string GetTrustedBondErrorImagePathForSoundProcessorModel(SoundProcessorModel model) => GetModelImagePath("trusted_bond_error", model);

        public static string GetConnectErrorBluetoothImagePathForSoundProcessorModel(SoundProcessorModel model) => GetModelImagePath("connect_error_bluetooth", model);

        public static string GetConnectErrorGeneralImagePathForSoundProcessorModel(SoundProcessorModel model) => GetModelImagePath("connect_error_general", model);

        public static string GetConnectRestartPromptImagePathForSoundProcessorModel(SoundProcessorModel model) => GetModelImagePath("connect_restart_prompt", model);

        public static string GetConnectTrustedBondImageInstructionPathForSoundProcessorModel(SoundProcessorModel model) => GetModelImagePath("connect_trusted_bond_instruction", model);

        private static string ToFileName(string name) => (name ?? string.Empty).Trim().ToLowerInvariant().Replace(' ', '_');

        /// <summary>
        /// A picture of a sound processor model; the Baha 6 one where the model has none of its own.
        /// </summary>
        private static string GetModelImagePath(string image, SoundProcessorModel model)
        {
            switch (model)
            {
                case SoundProcessorModel.BAHA5:
                    return $"{image}_baha_5";
                case SoundProcessorModel.BAHA5Power:
                    return $"{image}_baha_5_power";
                case SoundProcessorModel.BAHA5Superpower:
                    return $"{image}_baha_5_superpower";
                default:
                    return $"{image}_baha_6";
            }
        }
    }
}
