// Stand-in for Xamarin.Forms' enumerations and small kinds of value that the app and its XAML name: each member the
// code or the XAML uses (XAML writes them by name).
namespace Xamarin.Forms
{
    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }

    public enum TextAlignment { Start, Center, End }

    public enum Aspect { AspectFit, AspectFill, Fill }

    [System.Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    [System.Flags]
    public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    public enum StackOrientation { Vertical, Horizontal }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }

    public enum ScrollBarVisibility { Default, Always, Never }

    public enum SeparatorVisibility { Default, None }

    public enum ListViewSelectionMode { None, Single }

    public enum SelectionMode { None, Single, Multiple }

    /// <summary>
    /// RecycleElementAndDataTemplate is 2 here, but in Xamarin.Forms it is 3, which matters only
    /// where the value is stored or compared as a number.
    /// </summary>
    public enum ListViewCachingStrategy { RetainElement, RecycleElement, RecycleElementAndDataTemplate }

    public enum FlyoutBehavior { Disabled, Flyout, Locked }

    public enum FlyoutHeaderBehavior { Default, Fixed, Scroll, CollapseOnScroll }

    public enum ScrollMode { Disabled, Enabled, Auto }

    public enum OSAppTheme { Unspecified, Light, Dark }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }

    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public enum WebNavigationEvent { Back = 1, Forward, NewPage, Refresh }

    public enum WebNavigationResult { Success = 1, Cancel, Timeout, Failure }

    public enum ReturnType { Default, Done, Go, Next, Search, Send }

    /// <summary>The kind of keyboard an entry asks for, written in XAML by name ("Telephone").</summary>
    [TypeConverter(typeof(KeyboardTypeConverter))]
    public sealed class Keyboard
    {
        private readonly string name;

        private Keyboard(string name)
        {
            this.name = name;
        }

        public static Keyboard Default { get; } = new Keyboard(nameof(Default));

        public static Keyboard Text { get; } = new Keyboard(nameof(Text));

        public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));

        public static Keyboard Telephone { get; } = new Keyboard(nameof(Telephone));

        public static Keyboard Email { get; } = new Keyboard(nameof(Email));

        public static Keyboard Url { get; } = new Keyboard(nameof(Url));

        public override string ToString() => name;
    }

    public sealed class KeyboardTypeConverter : TypeConverter
    {
        /// <summary>
        /// Only the six names above convert, so "Chat" or "Plain" throws here, though Xamarin.Forms
        /// knows both.
        /// </summary>
        public override object ConvertFromInvariantString(string value)
            => typeof(Keyboard).GetProperty(value.Trim().Replace("Keyboard.", string.Empty))?.GetValue(null)
                ?? throw new System.InvalidOperationException($"Cannot convert \"{value}\" into Keyboard");
    }
}
