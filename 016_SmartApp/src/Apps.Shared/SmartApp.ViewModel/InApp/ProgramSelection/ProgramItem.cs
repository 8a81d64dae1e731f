using SmartApp.Core.Services.Programs;

namespace SmartApp.ViewModel.InApp.ProgramSelection
{
    /// <summary>
    /// A program as the program selector on the home screen shows it.
    /// </summary>
    public class ProgramItem
    {
        public ProgramItem(ProgramSide side, string name, string id, string iconPathDefault, string iconPathSelected, bool supportsStreamingVolume, bool isOriginal)
        {
            Side = side;
            Name = name;
            Id = id;
            IconPathDefault = iconPathDefault;
            IconPathSelected = iconPathSelected;
            SupportsStreamingVolume = supportsStreamingVolume;
            IsOriginal = isOriginal;
        }

        public ProgramSide Side { get; }

        public string Name { get; }

        public string Id { get; }

        public string IconPathDefault { get; }

        public string IconPathSelected { get; }

        /// <summary>
        /// The icon in the look that the item's selection calls for.
        /// </summary>
        public string IconPath => Selected ? IconPathSelected : IconPathDefault;

        public bool SupportsStreamingVolume { get; }

        public bool IsOriginal { get; }

        public bool Selected { get; set; }

        public bool Enabled { get; set; }
    }
}
