using SmartApp.Core.Enumerations;

namespace SmartApp.Core.Models
{
    /// <summary>
    /// What a banner shows: its kind, the state it tells, its text, and whether it hides by itself.
    /// </summary>
    public class BannerDataModel
    {
        public BannerType BannerType { get; set; }

        public BannerState BannerState { get; set; }

        public string Text { get; set; }

        public bool AutoHideBanner { get; set; }
    }
}
