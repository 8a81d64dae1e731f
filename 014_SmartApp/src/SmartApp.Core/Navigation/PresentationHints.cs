using MvvmCross.ViewModels;

namespace SmartApp.Core
{
    /// <summary>
    /// All PresentationHints hints that should be passed through .CloseAll in order for it to succeed.
    /// </summary>
    public class CloseAllModalsHint : MvxPresentationHint
    {
        public CloseAllModalsHint() : base((MvxBundle)null)
        {
        }
    }

    public class PresentationHints
    {
        public const string BundleKey = "DISPLAY_TARGET";

        public const string Modal = "MODAL";
        public const string Main = "MAIN";
        public const string Master = "MASTER";
        public const string Detail = "DETAIL";
        public const string Root = "ROOT";
        public const string Close = "Close";

        public static MvxBundle Build(string type)
        {
            return new MvxBundle(new System.Collections.Generic.Dictionary<string, string> { { BundleKey, type } });
        }
    }
}
